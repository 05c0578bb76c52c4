using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// TextWithBlockCover.xaml 的交互逻辑
    /// </summary>
    public partial class TextWithBlockCover : UserControl
    {
        /// <summary>
        /// Both inner elements take this control as DataContext, so their bindings resolve against
        /// its properties.
        /// </summary>
        public TextWithBlockCover()
        {
            InitializeComponent();
            tBlock.DataContext = this;
            tBox.DataContext = this;
        }

        /// <summary>
        /// TitleContent 依赖属性
        /// </summary>
        public static readonly DependencyProperty TitleContentProperty =
            DependencyProperty.Register("TitleContent", typeof(string), typeof(TextWithBlockCover),
                    new PropertyMetadata(null, OnTextPropertyChanged));

        /// <summary>
        /// 获取或设置TitleContent
        /// </summary>
        /// <value>
        /// TitleContent.
        /// </value>
        public string TitleContent
        {
            get { return (string)GetValue(TitleContentProperty); }
            set { SetValue(TitleContentProperty, value); }
        }

        /// <summary>
        /// 当<see cref="TitleContentProperty"/>发生变化时的回调
        /// </summary>
        /// <param name="d">A <see cref="DependencyObject"/>.</param>
        /// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/>.</param>
        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextWithBlockCover control == false)
            {
                return;
            }

            // A null value leaves both texts unchanged, so setting TitleContent to null does not
            // clear the displayed title.
            if (e.NewValue != null)
            {
                // Appending an empty string turns the boxed value into a string.
                control.tBlock.Text = e.NewValue + string.Empty;
                control.tBox.Text = e.NewValue + string.Empty;
            }
        }

        /// <summary>
        /// 当<see cref="TitleContentProperty"/>属性文字发生变化时触发
        /// </summary>
        /// <param name="sender">Textbox.</param>
        /// <param name="e">Routed event arguments.</param>
        private void TBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            tBlock.Text = tBox.Text;
            TitleContent = tBox.Text;
            TitleTextChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Titles the text changed event
        /// </summary>
        public event RoutedEventHandler TitleTextChanged;

        /// <summary>
        /// After Lost Focus events
        /// </summary>
        public event RoutedEventHandler AfterLostFocus;
        /// <summary>
        /// Handles the LostFocus event of the tBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void TBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Subscribers are notified before the control switches back to plain text.
            AfterLostFocus?.Invoke(sender, e);
            ConfirmTitleContent();
        }

        /// <summary>
        /// Confirms the title content.
        /// </summary>
        private void ConfirmTitleContent()
        {
            tBox.Visibility = Visibility.Collapsed;
            tBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handles the PreviewMouseLeftButtonDown event of the tBlock control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void TBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from being routed further after editing has
            // started.
            SetFocusTBox();
            e.Handled = true;
        }

        /// <summary>
        /// Handles the KeyUp event of the tBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void TBox_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyUp is attached to the whole control, so Enter from any child ends editing. The
            // text is already kept in step by TextChanged.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                ConfirmTitleContent();
            }
        }

        /// <summary>
        /// Sets the focus t box.
        /// </summary>
        private void SetFocusTBox()
        {
            tBlock.Visibility = Visibility.Collapsed;
            tBox.Visibility = Visibility.Visible;
            tBox.Focus();
            // Puts the caret after the last character. For empty text both branches give 0.
            tBox.CaretIndex = tBox.Text.Length - 1 >= 0 ? tBox.Text.Length : 0;
        }

        /// <summary>
        /// Focus is moved off the button before the text box is shown and focused.
        /// </summary>
        private void EditTitleBtn_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            SetFocusTBox();
        }
    }
}
