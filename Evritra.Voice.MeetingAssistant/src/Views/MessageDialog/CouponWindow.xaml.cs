using System.Windows;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// Takes an activation code. The code that redeems it is not part of this program, so a code
    /// typed here gives no time: the window only answers whether one was entered.
    /// </summary>
    public partial class CouponWindow : Window
    {
        public CouponWindow(FileWindowInfo windowInfo)
        {
            InitializeComponent();
            TitleText.Text = windowInfo.Title;
            PlaceHolderText.Text = windowInfo.Message;
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = !string.IsNullOrWhiteSpace(CodeText.Text);
        }
    }
}
