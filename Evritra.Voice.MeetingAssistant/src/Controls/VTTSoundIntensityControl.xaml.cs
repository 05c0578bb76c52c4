/*
 * Code-behind that only loads the sound intensity control's XAML in its constructor, adding no
 * handlers or state here.
 */
using Evritra.Voice.VoiceViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// VttSoundIntensityControl.xaml 的交互逻辑
    /// </summary>
    public partial class VTTSoundIntensityControl : UserControl
    {
        public VTTSoundIntensityControl()
        {
            InitializeComponent();
        }
    }
}
