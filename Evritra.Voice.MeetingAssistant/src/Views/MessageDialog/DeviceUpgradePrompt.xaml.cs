/*
 * A dialog window whose two click handlers close it and report the user's choice through
 * DialogResult, true for upgrade and false otherwise.
 */
using Evritra.Voice.Localization;
using System.Windows;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// DeviceUpgradePrompt.xaml
    /// </summary>
    public partial class DeviceUpgradePrompt : Window
    {
        public DeviceUpgradePrompt()
        {
            InitializeComponent();
        }

        private void OnUpgradeClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works when the window was opened with ShowDialog, which
            // then returns true.
            this.DialogResult = true;
            this.Close();
        }

        private void OnClose_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns false here.
            this.DialogResult = false;
            this.Close();
        }
    }
}
