using System.Windows;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// The editing-tips window; OK answers true.
    /// </summary>
    public partial class EditTipsWindow : Window
    {
        public EditTipsWindow()
        {
            InitializeComponent();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
