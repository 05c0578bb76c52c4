using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// The prompt the folder pickers of the recorder and playback views show in their popup.
    /// </summary>
    public partial class FolderNameError : UserControl
    {
        public FolderNameError()
        {
            InitializeComponent();
        }
    }
}
