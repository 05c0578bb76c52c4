/*
 * Offers extra actions for one device type, using the CMS device list passed to the constructor.
 * The help and feedback buttons look up that type's URLs and open them only if they use https. The
 * smart-key button builds a nested popup whose size and content depend on whether the active
 * meeting input looks like a headset of a listed type. The rename button hands off to the rename
 * window when Bluetooth is on and a MAC address is known; static events announce the popup closing
 * and the window appearing.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Common.CMSCloudAPI;
using Evritra.Voice.DataModels.UI;
using Evritra.Voice.MeetingAssistant.Utility;
using Evritra.Voice.MeetingAssistant.Views.DeviceView;
using Evritra.Voice.MeetingAssistant.Views.DeviceView.Data;
using Evritra.Voice.VoiceViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// Interaction logic for DeviceCheckMorePopup.xaml
    /// </summary>
    public partial class DeviceCheckMorePopup : UserControl
    {
        private const string ClassName = "DevicesView";

        private CMSDeviceList.Devicelist[] _deviceList;
        private string _deviceType;

        public delegate void SmartKeyPopupClosed();
        public static event SmartKeyPopupClosed ESmartKeyPopupClosed;

        public delegate void RenameDeviceWindowShown();
        public static event RenameDeviceWindowShown ERenameDeviceWindowShown;

        public DeviceCheckMorePopup(CMSDeviceList.Devicelist[] deviceList, string deviceType, bool isInstructionBtnShown, bool isQABtnShown)
        {
            InitializeComponent();
            _deviceList = deviceList;
            _deviceType = deviceType;
            // Each help button is collapsed, not just hidden, when its flag is false, so it takes
            // no layout space.
            InstructionBtn.Visibility = isInstructionBtnShown ? Visibility.Visible : Visibility.Collapsed;
            QABtn.Visibility = isQABtnShown ? Visibility.Visible : Visibility.Collapsed;
        }

        private void QABtn_Click(object sender, RoutedEventArgs e)
        {
            // An empty result means no matching https URL, so nothing is launched.
            string url = ExtractUrl(UrlType.FeebackUrl);
            if (!string.IsNullOrEmpty(url))
            {
                Process.Start(url);
            }
        }

        private void InstructionBtn_Click(object sender, RoutedEventArgs e)
        {
            string url = ExtractUrl(UrlType.GuideUrl);
            if (!string.IsNullOrEmpty(url))
            {
                Process.Start(url);
            }
        }
        private enum UrlType
        {
            FeebackUrl,
            GuideUrl
        }
        private string ExtractUrl(UrlType type)
        {
            // Returns the first entry of this popup's device type whose URL, after trimming,
            // starts with https in any letter case; the URL itself is returned untrimmed. Later
            // entries of the same type are tried if an earlier one fails the check, and "" comes
            // back when none pass.
            foreach (var device in _deviceList)
            {
                if (device.deviceType == _deviceType)
                {
                    if (type == UrlType.FeebackUrl)
                    {
                        if (device.feedBackUrl.Trim().StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return device.feedBackUrl;
                        }
                    }
                    else if (type == UrlType.GuideUrl)
                    {
                        if (device.guideUrl.Trim().StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return device.guideUrl;
                        }
                    }
                }
            }
            return "";
        }

        private void SmartKeyBtn_Click(object sender, RoutedEventArgs e)
        {
            QAGrid.Visibility = Visibility.Hidden;

            ShowSmartKeyPopup();
        }

        private async Task ShowSmartKeyPopup()
        {
            Popup smartkeyPopup = new Popup();
            // Placement is set on the UI dispatcher: the popup sits to the left of this control,
            // shifted 90 further left and 97 down, and closes when the user clicks outside it.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                smartkeyPopup.AllowsTransparency = true;
                smartkeyPopup.PlacementTarget = this;
                smartkeyPopup.HorizontalOffset = -90;
                smartkeyPopup.VerticalOffset = 97;
                smartkeyPopup.Placement = PlacementMode.Left;
                smartkeyPopup.StaysOpen = false;
            });

            var isBTConnected = await IsMeetingDeviceBTConnected();

            Application.Current.Dispatcher.InvokeAsync(()=>
            {
                if (isBTConnected)
                {
                    // A connected headset gets the larger 273 x 227 popup; otherwise it is 195 x
                    // 174.
                    smartkeyPopup.Width = 273;
                    smartkeyPopup.Height = 227;
                }
                else
                {
                    smartkeyPopup.Width = 195;
                    smartkeyPopup.Height = 174;
                }

                var content = new DeviceViewSmartKey(isBTConnected);
                smartkeyPopup.Child = content;
                content.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                content.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                smartkeyPopup.IsOpen = true;

                // Removing before adding keeps a single Closed subscription, so the closed event
                // fires once per close.
                smartkeyPopup.Closed -= Smartkeypopup_Closed;
                smartkeyPopup.Closed += Smartkeypopup_Closed;
            });
        }

        private async Task<bool> IsMeetingDeviceBTConnected()
        {
            string activeSpeakerName = await GetMeetingDeviceString();
            // No matching input device means there is no headset to detect.
            if (string.IsNullOrEmpty(activeSpeakerName)) return false;
            List<string> deviceNameList = new List<string>();
            foreach (var item in _deviceList)
            {
                deviceNameList.Add(item.deviceType);
            }

            foreach (string name in deviceNameList)
            {
                // Matches device names that contain a headset-microphone prefix, in the localized
                // or English form, followed directly by a listed device type; for type "X100" the
                // name "Headset Microphone (X100)" matches.
                if (activeSpeakerName.Contains("耳机式麦克风 (" + name)
                    || activeSpeakerName.Contains("Headset Microphone (" + name))
                {
                    return true;
                }

                // Also accepts a numbered prefix from 1 to 9 with a hyphen, with or without a
                // following space, so "Headset Microphone (2- X100)" matches for type "X100";
                // two-digit numbers are not tried.
                for (int i = 1; i < 10; i++)
                {
                    if (activeSpeakerName.Contains(string.Format("耳机式麦克风 ({0}-", i.ToString()) + name)
                        || activeSpeakerName.Contains(string.Format("耳机式麦克风 ({0}- ", i.ToString()) + name)
                        || activeSpeakerName.Contains(string.Format("Headset Microphone ({0}-", i.ToString()) + name)
                        || activeSpeakerName.Contains(string.Format("Headset Microphone ({0}- ", i.ToString()) + name))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private async Task<string> GetMeetingDeviceString()
        {
            List<string> deviceList = new List<string>();
            foreach (var item in _deviceList)
            {
                deviceList.Add(item.deviceType);
            }

            string result = "";
            // When the current input is not the meeting device, the result is the first input
            // device in list order whose name contains any listed device type; otherwise it is the
            // current working input's name. An empty string means no device matched.
            if (ViewModelManager.Instance.SettingViewModelInstance.IsCurrentMeetingDevice == false)
            {
                foreach (SoundDevice item in ViewModelManager.Instance.SettingViewModelInstance.InputSoundDeviceList)
                {
                    foreach (string name in deviceList)
                    {
                        if (item.DeviceName.Contains(name))
                        {
                            result = item.DeviceName;
                            // break exits only the inner loop; the check below ends the outer one.
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(result)) break;
                }
            }
            else
            {
                result = ViewModelManager.Instance.SettingViewModelInstance.CurrentWorkingInputDevice.DeviceName;
            }
            return result;
        }

        private async Task<CMSDeviceList> GetCMSInfoAsync()
        {
            // Without a CUI token no request is made and null is returned.
            if (string.IsNullOrEmpty(HttpRequestAgent.CuiToken))
            {
                Logger.Instance.Info(ClassName, nameof(GetCMSInfoAsync), ", cui token is null or empty string");
                return null;
            }

            Tuple<CMSDeviceList, bool> cmsInfo = await CMSDevice.Instance.GetDeviceListAsync();
            if (cmsInfo == null)
            {
                Logger.Instance.Info(ClassName, nameof(GetCMSInfoAsync), ", cmsInfo fetched from CMS is still null, might caused by network issue");
                return null;
            }

            Logger.Instance.Info(ClassName, nameof(GetCMSInfoAsync), ", GetDeviceListAsync returns valid cmsInfo");
            // Only the device list is returned; the tuple's Boolean is not used here.
            return cmsInfo.Item1;
        }

        private void Smartkeypopup_Closed(object sender, EventArgs e)
        {
            // Raised through the static event, so every subscriber hears it whichever popup
            // instance closed.
            DeviceCheckMorePopup.ESmartKeyPopupClosed?.Invoke();
        }

        private async void RenameBtn_Click(object sender, RoutedEventArgs e)
        {
            // Renaming requires Bluetooth to be enabled and the currently operated device block to
            // have a MAC address.
            if ((await DeviceUtility.Instance.IsBTEnabledAsync()) && !String.IsNullOrEmpty(DevicesView.OperatingBTDeviceBlockInfo.macAddr))
            {
                this.Visibility = Visibility.Hidden;
                Utility.Utility utility = new Utility.Utility();
                utility.SetDeviceRenameWindow(DeviceRenameStatus.Visible);
                ERenameDeviceWindowShown?.Invoke();
            }
            else
            {
                RenameWarningOfBTBorder.Visibility = Visibility.Visible;
                // The warning stays visible for 2000 ms; the timer stops itself on its first tick,
                // so the warning is hidden only once.
                new DispatcherTimer(TimeSpan.FromMilliseconds(2000), DispatcherPriority.Normal, new EventHandler((s2, e2) =>
                {
                    (s2 as DispatcherTimer).Stop();
                    RenameWarningOfBTBorder.Visibility = Visibility.Hidden;
                }), System.Windows.Application.Current.Dispatcher).Start();
            }
        }

        private void SmartKeyQAImage_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering over the smart-key help image shows the hint grid, and leaving it hides the
            // grid.
            QAGrid.Visibility = Visibility.Visible;
        }

        private void SmartKeyQAImage_MouseLeave(object sender, MouseEventArgs e)
        {
            QAGrid.Visibility = Visibility.Hidden;
        }
    }
}
