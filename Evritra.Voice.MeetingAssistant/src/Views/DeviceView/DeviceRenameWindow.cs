/*
 * A dialog for renaming a device. When the dialog becomes visible, a 300 ms timer reloads the
 * current name from the block in DevicesView.OperatingBTDeviceBlockInfo into the input, then
 * focuses and selects it. It stops once the box reports focus. Every text change checks the
 * trimmed text against a 30-character limit and WindowHelper's illegal-character test, and enables
 * or disables confirm with a matching prompt. Confirm raises the static ERenameButtonClicked event
 * with the text box and the trimmed name, and does not close the window itself. The close button
 * sets DialogResult to false and reports Collapse status through Utility.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.MeetingAssistant.Controls;
using Evritra.Voice.MeetingAssistant.Utility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Application = System.Windows.Application;
using TextBox = System.Windows.Controls.TextBox;

namespace Evritra.Voice.MeetingAssistant.Views.DeviceView
{
    /// <summary>
    /// DeviceRenameWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceRenameWindow : Window
    {
        public UIElement Target;
        /// <summary>
        /// The event is static, so every subscriber hears confirmations from any instance of this
        /// window.
        /// </summary>
        public static event RenameButtonClicked ERenameButtonClicked;
        /// <summary>
        /// Runs only while the window is visible, and retries focus and selection on each tick
        /// until the text box reports focus.
        /// </summary>
        private readonly DispatcherTimer FocusTimer = new DispatcherTimer();
        /// <summary>
        /// Applies to trimmed text: 30 characters are accepted, while 31 disable confirm and show
        /// the too-long prompt.
        /// </summary>
        private readonly int MaxCount = 30;
        public DeviceRenameWindow()
        {
            this.InitializeComponent();
            this.RenameConfirmBtn.IsEnabled = true;
            // Removing before adding keeps exactly one subscription to each handler.
            this.IsVisibleChanged -= this.DeviceRenameUserControl_IsVisibleChanged;
            this.IsVisibleChanged += this.DeviceRenameUserControl_IsVisibleChanged;

            this.FocusTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            this.FocusTimer.Tick -= FocusTimer_Tick;
            this.FocusTimer.Tick += FocusTimer_Tick;
        }
        private void DeviceRenameUserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the window's current Visibility rather than the event arguments, so any
            // non-Visible state stops the timer.
            if (this.Visibility == Visibility.Visible)
            {
                this.FocusTimer.Start();
            }
            else
            {
                this.FocusTimer.Stop();
            }
        }
        private void FocusTimer_Tick(object sender, EventArgs e)
        {
            // When blockUI is set it must be a Controls.DeviceBlock. The name is reloaded on every
            // tick until focus succeeds, so text typed before then is replaced.
            var ui = DevicesView.OperatingBTDeviceBlockInfo.blockUI;
            if (ui != null)
            {
                this.RenameInputTB.Text = (ui as Controls.DeviceBlock).DeviceNameTB.Text;
            }
            this.RenameInputTB.Focus();
            this.RenameInputTB.SelectAll();
            // If focus did not take, the timer keeps running and the next tick tries again.
            if (this.RenameInputTB.IsFocused)
                this.FocusTimer.Stop();
        }
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
            // The input is cleared after Close so the next showing starts empty until the timer
            // reloads the device name.
            this.RenameInputTB.Text = string.Empty;
            var _util = new Evritra.Voice.MeetingAssistant.Utility.Utility();
            _util.SetDeviceRenameWindow(DeviceRenameStatus.Collapse);

        }

        private void RenameConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            var recordName = this.RenameInputTB.Text;
            // Leading and trailing spaces are dropped, so "  Room A " is sent as "Room A". No
            // length or character check happens here; that relies on the button state set in
            // RenameInputTB_TextChanged.
            recordName = recordName.Trim();
            ERenameButtonClicked?.Invoke(this.RenameInputTB, recordName);
        }

        //超长处理
        private void RenameInputTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Dispatcher.Invoke runs the check synchronously on the UI thread that owns the button
            // and prompt.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var curLen = (sender as TextBox).Text.Trim();
                if (curLen.Length > this.MaxCount)
                {
                    this.RenameConfirmBtn.IsEnabled = false;
                    this.FileNamePrompt.updatePrompt(StringResources.FileNameTooLong);
                }
                else
                {
                    this.RenameConfirmBtn.IsEnabled = true;
                    if (this.FileNamePrompt.Visibility == Visibility.Visible)
                    {
                        this.FileNamePrompt.hidePrompt();
                    }
                }

                // This runs after the length check, so its prompt wins. For example, 35 characters
                // that include an illegal one show the invalid-letter prompt. A short name with an
                // illegal character has its prompt hidden by the else branch and then shown again
                // here.
                if (WindowHelper.IfExistIllegalChar(curLen))
                {
                    this.FileNamePrompt.updatePrompt(StringResources.FileNameInvalidLetter);
                    this.RenameConfirmBtn.IsEnabled = false;
                }
            });
        }
        /// <summary>
        /// Handlers receive the input TextBox itself as well as the trimmed name.
        /// </summary>
        public delegate void RenameButtonClicked(TextBox tb, string input);
    }
}
