/*
 * Shows one device's name, type and firmware version, and relays its clicks through static events,
 * so a subscriber hears from every block whichever instance raised them. The constructor stores
 * the parent element and the version, then lays out the text. Before the firmware icon announces
 * the device type, the view model must confirm the upgrade dialog.
 */
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// Interaction logic for DeviceBlock.xaml
    /// </summary>
    public partial class DeviceBlock : UserControl
    {
        private string _fwVer = "";
        private UIElement _parent;

        public delegate void CheckMoreMouseClick(UIElement target);
        public static event CheckMoreMouseClick ECheckMoreMouseClick;

        public delegate void FWUpgradeIconMouseEntered(bool entered);
        public static event FWUpgradeIconMouseEntered EFWUpgradeIconMouseEntered;

        public delegate void FWUpgradeIconMouseLeftButtonUp(string deviceType);
        public static event FWUpgradeIconMouseLeftButtonUp EFWUpgradeIconMouseLeftButtonUp;

        public DeviceBlock(UIElement parent, string fwVer)
        {
            InitializeComponent();
            this._parent = parent;
            this._fwVer = fwVer;
            InitUI();
        }

        private void InitUI()
        {
            // "-1.0.0" and empty both mean no known version: the version line is hidden and the
            // name and type lines move down to fill its space.
            if(_fwVer == "-1.0.0" || string.IsNullOrEmpty(_fwVer))
            {
                DeviceFWVerTB.Text = StringResources.DeviceView_FWVer;
                DeviceFWVerTB.Visibility = Visibility.Hidden;
                DeviceNameTB.Margin = new Thickness(0, 15, 0, 0);
                DeviceTypeTB.Margin = new Thickness(0, 6, 0, 0);
            }
            else
            {
                // For example, version "1.2.3" shows the label followed by "V1.2.3".
                DeviceFWVerTB.Text = StringResources.DeviceView_FWVer + "V" + _fwVer;
                DeviceFWVerTB.Visibility = Visibility.Visible;
                DeviceNameTB.Margin = new Thickness(0, 6, 0, 0);
                DeviceTypeTB.Margin = new Thickness(0, 4, 0, 0);
            }
        }

        private void CheckMoreBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while the parent element has any Effect applied.
            if (_parent.Effect != null) return;
            ECheckMoreMouseClick?.Invoke(this._parent);
        }

        private void UpgradeIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            EFWUpgradeIconMouseEntered?.Invoke(true);
        }

        private void UpgradeIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            EFWUpgradeIconMouseEntered?.Invoke(false);
        }

        private void UpgradeIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                ChangeViewEventArgs eventArgs = new ChangeViewEventArgs()
                {
                    ToView = ViewType.DialogView2FWUpgrade
                };
                // Only a true result from the dialog handler continues; false or null stops here.
                if (ViewModelManager.Instance.ShowMessageDialogEvent.Invoke(eventArgs) == true)
                {
                    // Recovers the bare device type by removing the localized type label from the
                    // displayed text.
                    string tempType = DeviceTypeTB.Text.Replace(StringResources.DeviceView_Type, "");
                    EFWUpgradeIconMouseLeftButtonUp?.Invoke(tempType);
                }
            }
        }
    }
}
