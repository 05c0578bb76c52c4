/*
 * Code-behind that only loads the composing control's XAML; its RadioButton click handler has an
 * empty body, so clicks change nothing here.
 */
using Evritra.Voice.VoiceViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// TranslateComposingControl.xaml 的交互逻辑
    /// </summary>
    public partial class TranslateComposingControl : UserControl
    {
        public TranslateComposingControl()
        {
            InitializeComponent();
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
