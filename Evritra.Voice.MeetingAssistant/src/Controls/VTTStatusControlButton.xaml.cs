/*
 * Code-behind that only loads the VTT status button's XAML in its constructor and adds no handlers
 * or state of its own.
 */
using Evritra.Voice.VoiceViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// VTTStatusControlButton.xaml 的交互逻辑
    /// </summary>
    public partial class VTTStatusControlButton : UserControl
    {
        public VTTStatusControlButton()
        {
            InitializeComponent();
        }
    }
}
