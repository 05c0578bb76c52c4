using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Evritra.Voice.MeetingAssistant.Views.DeviceView
{
    /// <summary>
    /// How to use the smart key, shown in the device popup; a Bluetooth headset has its own picture.
    /// </summary>
    public partial class DeviceViewSmartKey : UserControl
    {
        public DeviceViewSmartKey(bool isBTConnected)
        {
            InitializeComponent();
            SmartKeyImage.Source = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/DeviceView/"
                + (isBTConnected ? "img_SmartKey_BT.png" : "img_SmartKey.png")));
        }
    }
}
