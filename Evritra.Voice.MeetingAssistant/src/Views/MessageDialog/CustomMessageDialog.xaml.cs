/*
 * Fills a message window from MessageDialogInfo and ends it in one of two ways. The buttons set
 * IsCancel and IsPressedClose before Finish, so the opener can read them after the window ends.
 * Finish closes a modeless window or sets DialogResult, which closes a modal one. Position is
 * applied on Loaded, once the actual size is known.
 */
using System.Windows;
using System.Windows.Media;
using Evritra.Voice.VoiceViewModel;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// The message box the dialog broker opens: title, message, and Yes/No. Yes answers true; No
    /// and the close button answer false and set IsCancel, the close button also IsPressedClose.
    /// ONLY_ONE_BUTTON shows Yes alone. NoWait dialogs are shown modeless and only close.
    /// </summary>
    public partial class CustomMessageDialog : Window
    {
        private readonly MessageDialogInfo _info;

        public bool IsPressedClose { get; private set; }

        public bool IsCancel { get; private set; }

        public CustomMessageDialog(MessageDialogInfo info)
        {
            InitializeComponent();
            _info = info;
            TitleText.Text = info.Title;
            MainText.Text = info.MainMessage;
            SubText.Text = info.Subtopic;
            // An empty or null subtopic collapses the line so it takes no space.
            SubText.Visibility = string.IsNullOrEmpty(info.Subtopic) ? Visibility.Collapsed : Visibility.Visible;
            if (!string.IsNullOrEmpty(info.YesBtn_Text))
            {
                YesBtn.Content = info.YesBtn_Text;
            }
            if (!string.IsNullOrEmpty(info.NoBtn_Text))
            {
                NoBtn.Content = info.NoBtn_Text;
            }
            NoBtn.Visibility = info.MessageDialogType == Dialog_Type.ONLY_ONE_BUTTON ? Visibility.Collapsed : Visibility.Visible;
            if (info.IsBlueBG)
            {
                RootBorder.Background = new SolidColorBrush(Color.FromRgb(0xE8, 0xF3, 0xFF));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_info.Placement == Placement.BottomRightScreen)
            {
                // ActualWidth and ActualHeight are only valid after layout, hence Loaded;
                // subtracting them puts the window's bottom-right corner on the work area's, clear
                // of the taskbar.
                Left = SystemParameters.WorkArea.Right - ActualWidth;
                Top = SystemParameters.WorkArea.Bottom - ActualHeight;
            }
            else if (_info.Placement == Placement.Coord)
            {
                // Any other Placement leaves Left and Top as they are.
                Left = _info.CoordRect.X;
                Top = _info.CoordRect.Y;
            }
        }

        private void YesBtn_Click(object sender, RoutedEventArgs e)
        {
            Finish(true);
        }

        private void NoBtn_Click(object sender, RoutedEventArgs e)
        {
            IsCancel = true;
            Finish(false);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            IsPressedClose = true;
            IsCancel = true;
            Finish(false);
        }

        private void Finish(bool result)
        {
            // Setting DialogResult on a window not opened with ShowDialog throws
            // InvalidOperationException, so a modeless dialog must close, and its answer is only
            // in the flags.
            if (_info.NoWait)
            {
                Close();
            }
            else
            {
                DialogResult = result;
            }
        }
    }
}
