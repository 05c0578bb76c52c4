/*
 * A toast control whose dependency properties push their values straight into named XAML elements.
 * The background goes to Border, the text color to both runs, the notification's texts and
 * commands to the runs and buttons, and the close flag to the button's visibility. IsShowToast
 * drives a storyboard that the constructor looks up by key. Setting it to true restarts that
 * storyboard and snaps the property back to false.
 */
using Evritra.Voice.VoiceViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    public partial class WindowTopToast : UserControl
    {
       
        /// <summary>
        /// Stays null when the constructor finds no ToastStoryboard resource, and ShowToast and
        /// HideToast then do nothing.
        /// </summary>
        Storyboard _storyboard = null;
        public static readonly DependencyProperty ToastBackgroundProperty =
    DependencyProperty.Register("ToastBackground", typeof(Brush), typeof(WindowTopToast), new PropertyMetadata(default(Brush), new PropertyChangedCallback(OnToastBackgroundPropertyChanged)));
        public Brush ToastBackground
        {
            get { return (Brush)GetValue(ToastBackgroundProperty); }
            set { SetValue(ToastBackgroundProperty, value); }
        }

        private static void OnToastBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is WindowTopToast control))
                return;
            // Only the border's background changes. A value that is not a Brush clears it.
            control.Border.Background = e.NewValue as Brush;
        }

        public static readonly DependencyProperty NotificationProperty =
DependencyProperty.Register("Notification", typeof(NotificationInfo), typeof(WindowTopToast), new PropertyMetadata(default(object), new PropertyChangedCallback(OnNotificationPropertyChanged)));
       
        public NotificationInfo Notification
        {
            get { return (NotificationInfo)GetValue(NotificationProperty); }
            set { SetValue(NotificationProperty, value); }
        }
        private static void OnNotificationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is WindowTopToast control))
                return;
            // A null or non-NotificationInfo value makes LoadInfo return early, so the previous
            // texts and commands stay shown.
            NotificationInfo info = e.NewValue as NotificationInfo;
            control.LoadInfo(info);
        }
        private void LoadInfo(NotificationInfo info)
        {
            if (info == null) return;
            TipRun.Text = info.PreText;
            ActionRun.Text = info.LinkText;
            // The link and the close button invoke the commands carried by the notification
            // object.
            ActionHyper.Command = info.HyperLinkCommand;
            CloseBtn.Command = info.CloseNotificationCommand;
        }


        public static readonly DependencyProperty TextColorProperty =   DependencyProperty.Register("TextColor", typeof(Brush), typeof(WindowTopToast), new PropertyMetadata(default(Brush), new PropertyChangedCallback(OnTextColorPropertyChanged)));
        /// <summary>
        /// 文案颜色
        /// </summary>
        public Brush TextColor
        {
            get { return (Brush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        private static void OnTextColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is WindowTopToast control))
                return;
            // Both runs get the same brush, so the tip text and the action text share one color.
            control.TipRun.Foreground = e.NewValue as Brush;
            control.ActionRun.Foreground = e.NewValue as Brush;
        }

        public static readonly DependencyProperty IsShowToastProperty =     DependencyProperty.Register("IsShowToast", typeof(bool), typeof(WindowTopToast), new PropertyMetadata(false
        , new PropertyChangedCallback(OnIsShowToastPropertyChanged)));
       
        /// <summary>
        /// 是否展示toast
        /// </summary>
        public bool IsShowToast
        {
            get { return (bool)GetValue(IsShowToastProperty); }
            set { SetValue(IsShowToastProperty, value); }
        }

        private static bool ValueCallback(object value)
        {
            return false;
        }

        private static void OnIsShowToastPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is WindowTopToast control))
                return;
        
            // The boxed bool prints as True or False, which TryParse reads back. A failed parse
            // leaves flag false and hides the toast.
            bool.TryParse(e.NewValue.ToString(), out bool flag);
            if (flag)
                control.ShowToast();
            else
                control.HideToast();
        }
        private void ShowToast()
        {
            if (_storyboard != null)
            {
                // Resetting to false before Begin re-enters the change callback, which stops any
                // running storyboard. It also returns the property to false, so a later true is a
                // real change and shows the toast again.
                IsShowToast = false;
                _storyboard.Begin();
            }
        }
        private void HideToast()
        {
            if (_storyboard != null)
            {
                // Stop removes the storyboard's animated values, so the animated elements fall
                // back to their base values.
                _storyboard.Stop();
            }
        }
        public static readonly DependencyProperty IsShowCloseButtonProperty =
    DependencyProperty.Register("IsShowCloseButton", typeof(bool), typeof(WindowTopToast), new PropertyMetadata(true, new PropertyChangedCallback(OnIsShowCloseButtonPropertyChanged)));
        /// <summary>
        /// 是否展示Close
        /// </summary>
        public bool IsShowCloseButton
        {
            get { return (bool)GetValue(IsShowCloseButtonProperty); }
            set { SetValue(IsShowCloseButtonProperty, value); }
        }

        private static void OnIsShowCloseButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is WindowTopToast control))
                return;
            // Collapsed rather than Hidden, so the button takes no layout space when it is off.
            bool.TryParse(e.NewValue.ToString(), out bool flag);
            if (flag)
                control.CloseBtn.Visibility = Visibility.Visible;
            else
                control.CloseBtn.Visibility = Visibility.Collapsed;
        }
        public WindowTopToast()
        {
            InitializeComponent();
            // Looked up after InitializeComponent, so resources declared in this control's XAML
            // are already loaded.
            _storyboard = TryFindResource("ToastStoryboard") as Storyboard;
        }
    }
}
