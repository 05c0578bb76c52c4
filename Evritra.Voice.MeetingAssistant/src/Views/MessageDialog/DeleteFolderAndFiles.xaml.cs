using System.Windows;
using Evritra.Voice.VoiceViewModel;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// Confirms deleting the checked records when a folder is among them, and deletes them with
    /// their folders; the records view refreshes its list on true.
    /// </summary>
    public partial class DeleteFolderAndFiles : Window
    {
        public DeleteFolderAndFiles(FileWindowInfo windowInfo)
        {
            InitializeComponent();
            TitleText.Text = windowInfo.Title;
            MessageText.Text = windowInfo.Message;
        }

        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            ViewModelManager.Instance.RecordsViewModelInstance.IteratorDeleteFiles(true);
            DialogResult = true;
        }
    }
}
