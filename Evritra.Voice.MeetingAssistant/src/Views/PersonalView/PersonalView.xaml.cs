using System.Windows;
using System.Windows.Controls;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.ViewModel.common;

namespace Evritra.Voice.MeetingAssistant.Views.PersonalView
{
    /// <summary>
    /// The signed-in user's name, account ID and remaining time, read anew each time it shows.
    /// </summary>
    public partial class PersonalView : UserControl
    {
        public PersonalView()
        {
            InitializeComponent();
        }

        private async void PersonalView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This handler also runs on hide, and only a show refreshes.
            if (!IsVisible)
            {
                return;
            }
            NickNameText.Text = EvritraIDManager.Instance.GetNickName();
            UserIdText.Text = EvritraIDManager.Instance.GetUserID();
            await BalanceManager.Instance.GetAvailableTimeAsync(true);
            // The name and ID show before the balance request ends. The balance follows, empty if
            // CurrentAccount is null.
            BalanceText.Text = BalanceManager.Instance.CurrentAccount?.AllBalanceStr;
        }
    }
}
