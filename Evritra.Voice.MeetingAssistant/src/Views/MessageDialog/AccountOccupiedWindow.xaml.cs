using System.Windows;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// Tells that the account is in use elsewhere. Yes answers true (the broker then asks whether
    /// to keep the recording); No and the close button answer false, the close button also sets
    /// IsPressedClose.
    /// </summary>
    public partial class AccountOccupiedWindow : Window
    {
        public bool IsPressedClose { get; private set; }

        public AccountOccupiedWindow(MessageDialogInfo info)
        {
            InitializeComponent();
            TitleText.Text = info.Title;
            if (!string.IsNullOrEmpty(info.MainMessage))
            {
                MainText.Text = info.MainMessage;
            }
            if (!string.IsNullOrEmpty(info.YesBtn_Text))
            {
                YesBtn.Content = info.YesBtn_Text;
            }
            if (!string.IsNullOrEmpty(info.NoBtn_Text))
            {
                NoBtn.Content = info.NoBtn_Text;
            }
        }

        private void YesBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NoBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            IsPressedClose = true;
            DialogResult = false;
        }
    }
}
