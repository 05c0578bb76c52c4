using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// The shade the recorder view lays over itself while the microphone list is open.
    /// </summary>
    public partial class DeviceChangeAlarm : UserControl
    {
        public DeviceChangeAlarm()
        {
            InitializeComponent();
        }
    }
}
