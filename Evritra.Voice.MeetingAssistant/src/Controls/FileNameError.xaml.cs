using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// The prompt shown above a name box when the name cannot be used.
    /// </summary>
    public partial class FileNameError : UserControl
    {
        public FileNameError()
        {
            InitializeComponent();
        }

        public void updatePrompt(string prompt)
        {
            PromptText.Text = prompt;
            Visibility = Visibility.Visible;
        }

        public void hidePrompt()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
