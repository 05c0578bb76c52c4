/*
 * Lets the user step a subtitle font size up or down and pick source and target subtitle colours.
 * The size lives only as text in FontSizeTBK and moves by 2 within 6 to 72; each change is
 * announced through the bubbling FontSizeChanged routed event, so an ancestor must handle it to
 * apply the new size. Colour buttons write straight into the ConfigInstance of the
 * TranscribeMainViewModel found in DataContext, choosing the colour from each button's Tag string.
 */
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.ViewModel.TranscribeMain;
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// TextSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextSettingControl : UserControl
    {
        /// <summary>
        /// Registered with Bubble routing, so a parent element can handle FontSizeChanged from any
        /// nested TextSettingControl without holding a reference to it.
        /// </summary>
        public static readonly RoutedEvent FontSizeChangedEvent =
           EventManager.RegisterRoutedEvent("FontSizeChanged", RoutingStrategy.Bubble,
               typeof(RoutedEventHandler), typeof(TextSettingControl));

        
        public event RoutedEventHandler FontSizeChanged
        {
            add
            {
                AddHandler(FontSizeChangedEvent, value);
            }
            remove
            {
                RemoveHandler(FontSizeChangedEvent, value);
            }
        }

        /// <summary>
        /// Carries no size value, so handlers must read FontSizeTBK or the setting they bind to for
        /// the new number.
        /// </summary>
        private void RaiseFontSizeChangedEvent()
        {
           
            RoutedEventArgs newEventArgs = new RoutedEventArgs(TextSettingControl.FontSizeChangedEvent);
            RaiseEvent(newEventArgs);
        }
        public TextSettingControl()
        {
            InitializeComponent();
        }

        private void FontSubBtn_Click(object sender, RoutedEventArgs e)
        {
            // Text that does not parse leaves everything unchanged and raises nothing; for example
            // 8 becomes 6 and raises the event, while 7 would give 5, which is below the floor of
            // 6, so the click is ignored.
            if (double.TryParse(FontSizeTBK.Text, out double num) && num - 2 >= 6)
            {
                FontSizeTBK.Text = (num - 2).ToString();
                RaiseFontSizeChangedEvent();

            }
        }

        private void FontAddBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same rule at the top end: 70 becomes 72, but 71 would give 73, which is over 72, so
            // nothing changes and no event is raised.
            if (double.TryParse(FontSizeTBK.Text, out double num) && num + 2 <= 72)
            {
                FontSizeTBK.Text = (num + 2).ToString();
                RaiseFontSizeChangedEvent();
            }
        }

        /// <summary>
        /// Sets the source subtitle colour; does nothing unless the sender is a Button and
        /// DataContext is a TranscribeMainViewModel.
        /// </summary>
        private void FontColorBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            TranscribeMainViewModel viewModel = DataContext as TranscribeMainViewModel;
            if (btn == null || viewModel == null) return;
            string colorTag = btn.Tag as string;
            // Tag strings must match these case names exactly; any other tag, or a non-string Tag,
            // falls to default and leaves the colour as it was.
            switch (colorTag)
            {
                case "BlueSky":
                    viewModel.ConfigInstance.SubtitleFontColor = E_SubtileFontColor.BlueSky;
                    break;
                case "Green":
                    viewModel.ConfigInstance.SubtitleFontColor = E_SubtileFontColor.Green;
                    break;
                case "SilverGray":
                    viewModel.ConfigInstance.SubtitleFontColor = E_SubtileFontColor.SilverGray;
                    break;
                case "Pink":
                    viewModel.ConfigInstance.SubtitleFontColor = E_SubtileFontColor.Pink;
                    break;
                case "Yellow":
                    viewModel.ConfigInstance.SubtitleFontColor = E_SubtileFontColor.Yellow;
                    break;
                case "Red":
                    viewModel.ConfigInstance.SubtitleFontColor = E_SubtileFontColor.Red;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Same mapping as FontColorBtn_Click, but writes TargetSubtitleFontColor, so the two
        /// colour rows stay independent.
        /// </summary>
        private void TargetFontColorBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            TranscribeMainViewModel viewModel = DataContext as TranscribeMainViewModel;
            if (btn == null || viewModel == null) return;
            string colorTag = btn.Tag as string;
            switch (colorTag)
            {
                case "BlueSky":
                    viewModel.ConfigInstance.TargetSubtitleFontColor = E_SubtileFontColor.BlueSky;
                    break;
                case "Green":
                    viewModel.ConfigInstance.TargetSubtitleFontColor = E_SubtileFontColor.Green;
                    break;
                case "SilverGray":
                    viewModel.ConfigInstance.TargetSubtitleFontColor = E_SubtileFontColor.SilverGray;
                    break;
                case "Pink":
                    viewModel.ConfigInstance.TargetSubtitleFontColor = E_SubtileFontColor.Pink;
                    break;
                case "Yellow":
                    viewModel.ConfigInstance.TargetSubtitleFontColor = E_SubtileFontColor.Yellow;
                    break;
                case "Red":
                    viewModel.ConfigInstance.TargetSubtitleFontColor = E_SubtileFontColor.Red;
                    break;
                default:
                    break;
            }
        }
    }
}
