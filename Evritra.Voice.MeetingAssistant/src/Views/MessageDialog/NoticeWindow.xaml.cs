/*
 * Shows a simple notice. The constructor puts the given text into ContentText, and the close
 * button closes the window without setting DialogResult.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    public partial class NoticeWindow : Window
    {
        private const string ClassName = nameof(NoticeWindow);

        public NoticeWindow(string content)
        {
            InitializeComponent();
            ContentText.Text = content;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
