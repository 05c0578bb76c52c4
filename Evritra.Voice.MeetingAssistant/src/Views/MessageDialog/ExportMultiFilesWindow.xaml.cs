using System.Windows;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// Settings passed to ExportMultiFilesWindow: the text telling how many records are exported.
    /// </summary>
    public class ExportMultiFilesWindowInfo
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Confirms exporting the checked records; on true the broker asks for the folder and exports.
    /// </summary>
    public partial class ExportMultiFilesWindow : Window
    {
        public ExportMultiFilesWindow(ExportMultiFilesWindowInfo windowInfo)
        {
            InitializeComponent();
            MessageText.Text = windowInfo.Message;
        }

        private void ExportBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
