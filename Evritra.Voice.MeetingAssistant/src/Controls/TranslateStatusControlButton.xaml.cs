/*
 * Code-behind that only builds the translate status button's XAML content in its constructor and
 * adds no handlers or state of its own.
 */
using Evritra.Voice.VoiceViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// TranslateStatusControlButton.xaml interactive logic
    /// </summary>
    public partial class TranslateStatusControlButton : UserControl
    {
        public TranslateStatusControlButton()
        {
            InitializeComponent();
        }
    }
}
