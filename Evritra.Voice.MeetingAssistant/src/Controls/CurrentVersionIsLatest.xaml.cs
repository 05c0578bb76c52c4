using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// The toast the settings view shows after a check finds no newer version.
    /// </summary>
    public partial class CurrentVersionIsLatest : UserControl
    {
        public CurrentVersionIsLatest()
        {
            InitializeComponent();
        }
    }
}
