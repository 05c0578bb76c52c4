using System.Windows;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// Settings passed to CustomDialog.
    /// </summary>
    public class CustomDialogInfo
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// A titled message with OK, which answers true; closing the window answers false.
    /// </summary>
    public partial class CustomDialog : Window
    {
        public CustomDialog(CustomDialogInfo info)
        {
            InitializeComponent();
            TitleText.Text = info.Title;
            MessageText.Text = info.Message;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
