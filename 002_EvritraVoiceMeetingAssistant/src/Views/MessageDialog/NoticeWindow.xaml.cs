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

        /// <summary>
        /// The content argument is not used, so the window never shows it.
        /// </summary>
        public NoticeWindow(string content)
        {
            InitializeComponent();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
