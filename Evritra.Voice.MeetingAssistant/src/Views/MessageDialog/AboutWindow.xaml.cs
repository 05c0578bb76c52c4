using System.Reflection;
using System.Windows;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// The program's name and version.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            VersionText.Text = "V" + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
