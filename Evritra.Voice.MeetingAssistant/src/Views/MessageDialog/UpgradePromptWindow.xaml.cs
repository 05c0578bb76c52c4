/*
 * Shows release details and turns the window's end into starting or cancelling the updater.
 * _updating records that the user chose to update, so Closing and Closed can tell that close from
 * any other; _isForce stays false until SetUpdateDetails runs.
 */
using System;
using System.Windows;
using Evritra.Voice.Common;
using Evritra.Voice.MeetingAssistant.Upgrade;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// Tells of a new version. "Update now" starts the updater; closing otherwise cancels the
    /// upgrade. A forced update offers no way but updating.
    /// </summary>
    public partial class UpgradePromptWindow : Window
    {
        private bool _updating;
        private bool _isForce;

        public UpgradePromptWindow()
        {
            InitializeComponent();
        }

        public void SetUpdateDetails(UpdateInfoData data)
        {
            TitleText.Text = data.Title;
            VersionText.Text = "V" + data.Version;
            // Chinese UI cultures such as zh-CN or zh-TW get the Chinese notes; any other culture
            // gets the English.
            ContentText.Text = CultureInfoManager.CurrentUICulture.Name.StartsWith("zh") ? data.UpdateContents_zh : data.UpdateContents_en;
            _isForce = data.IsForce;
            LaterBtn.Visibility = data.IsForce ? Visibility.Collapsed : Visibility.Visible;
        }

        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close, so Window_Closing lets a forced prompt close and Window_Closed
            // does not cancel.
            _updating = true;
            Win32UpgradeController.Instance.StartUpdate();
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A forced prompt refuses every close, the title bar's included, until "Update now"
            // sets _updating.
            e.Cancel = _isForce && !_updating;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (!_updating)
            {
                Win32UpgradeController.Instance.CancelUpgrade();
            }
        }
    }
}
