using System.Linq;
using System.Windows;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// Settings passed to MoveToWindow. Meeting is the HistoryProperty to move.
    /// </summary>
    public class MoveToWindowInfo
    {
        public string Title { get; set; }

        public object Meeting { get; set; }
    }

    /// <summary>
    /// Moves a record into one of the records folders; true once HistoryManager has moved it.
    /// </summary>
    public partial class MoveToWindow : Window
    {
        private readonly MoveToWindowInfo _windowInfo;

        public MoveToWindow(MoveToWindowInfo windowInfo)
        {
            InitializeComponent();
            _windowInfo = windowInfo;
            TitleText.Text = windowInfo.Title;
            FolderList.ItemsSource = HistoryManager.Instance.GetHistory().Where(item => item.Type == MeetingType.Folder).ToList();
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            if (FolderList.SelectedItem is HistoryProperty folder)
            {
                DialogResult = HistoryManager.Instance.Move((HistoryProperty)_windowInfo.Meeting, folder.Name) == HistoryErrorCode.Success;
            }
        }
    }
}
