using System.Windows;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords;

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
    /// Moves a record to the top level (the first entry) or into one of the records folders, as the
    /// playback page's location box does; true once HistoryManager has moved it.
    /// </summary>
    public partial class MoveToWindow : Window
    {
        private readonly MoveToWindowInfo _windowInfo;

        public MoveToWindow(MoveToWindowInfo windowInfo)
        {
            InitializeComponent();
            _windowInfo = windowInfo;
            TitleText.Text = windowInfo.Title;
            FolderList.ItemsSource = RecordsViewModel.GetRecordsLocationList();
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            if (FolderList.SelectedItem is string folder)
            {
                DialogResult = HistoryManager.Instance.Move((HistoryProperty)_windowInfo.Meeting, FolderList.SelectedIndex == 0 ? null : folder) == HistoryErrorCode.Success;
            }
        }
    }
}
