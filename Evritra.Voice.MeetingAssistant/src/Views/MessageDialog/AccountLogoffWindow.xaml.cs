using System.Windows;
using Evritra.Voice.Common;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// Asks before signing out; OK signs the account out.
    /// </summary>
    public partial class AccountLogoffWindow : Window
    {
        public AccountLogoffWindow()
        {
            InitializeComponent();
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            EvritraIDManager.Instance.Logout();
            DialogResult = true;
        }
    }
}
