using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evritra.Voice.Common;
using Evritra.Voice.Common.CMSCloudAPI;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.MeetingAssistant.Controls;
using Evritra.Voice.MeetingAssistant.Device;
using Evritra.Voice.MeetingAssistant.Device.EvritraMeetingDevices;
using Evritra.Voice.MeetingAssistant.Utility;
using Evritra.Voice.MeetingAssistant.Views.DeviceView.Data;

namespace Evritra.Voice.MeetingAssistant.Views.DeviceView
{
    /// <summary>
    /// The meeting devices, one DeviceBlock each in DeviceBlockPanel, each in a Border of its own
    /// that is the block's parent. A block's "more" button opens DeviceCheckMorePopup and makes it
    /// the block being worked on; the view holds the rename window and shows the name the rename
    /// window confirms on that block.
    /// Each time it is shown it checks the CMS server's device types and their firmware; a confirmed
    /// upgrade flashes the device, and the flash's result refreshes the watchdog and the list.
    /// </summary>
    public partial class DevicesView : UserControl
    {
        private const string ClassName = nameof(DevicesView);

        public static DeviceRenameWindow _deviceRenameWindow;

        public static BlockInfo OperatingBTDeviceBlockInfo = new BlockInfo();

        private readonly Dictionary<string, DeviceUpgradeInfo> _upgradeInfos = new Dictionary<string, DeviceUpgradeInfo>();
        private CMSDeviceList.Devicelist[] _deviceList;
        private bool _isFirstTime = true;
        private bool _isRefreshing;
        private string _upgradingDeviceType;

        public DevicesView()
        {
            InitializeComponent();
            DeviceRenameWindow.ERenameButtonClicked -= OnRenameButtonClicked;
            DeviceRenameWindow.ERenameButtonClicked += OnRenameButtonClicked;
            DeviceBlock.EFWUpgradeIconMouseLeftButtonUp -= OnFWUpgradeClicked;
            DeviceBlock.EFWUpgradeIconMouseLeftButtonUp += OnFWUpgradeClicked;
            DeviceBlock.ECheckMoreMouseClick -= OnCheckMoreClicked;
            DeviceBlock.ECheckMoreMouseClick += OnCheckMoreClicked;
            ConcretDevice.ECallbackResult -= OnUpgradeResult;
            ConcretDevice.ECallbackResult += OnUpgradeResult;
            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    RefreshDevicesAsync();
                }
            };
        }

        /// <summary>
        /// One block for each device type of the CMS list whose device reports its firmware version
        /// (the pocket device through the watchdog, the others through their downloaded SDK).
        /// </summary>
        private async void RefreshDevicesAsync()
        {
            if (_isRefreshing)
            {
                return;
            }
            _isRefreshing = true;
            try
            {
                Tuple<CMSDeviceList, bool> cms = await CMSDevice.Instance.GetDeviceListAsync();
                _deviceList = cms?.Item1?.devicelist;
                if (_deviceList == null)
                {
                    return;
                }
                bool isFirstTime = _isFirstTime;
                _isFirstTime = false;
                DeviceBlockPanel.Children.Clear();
                _upgradeInfos.Clear();
                foreach (CMSDeviceList.Devicelist device in _deviceList)
                {
                    DeviceUpgradeInfo info = await Task.Run(() => DeviceFWUpgrade.Instance.GetDeviceUpgradeInfoAsync(device, isFirstTime, false));
                    if (info == null || string.IsNullOrEmpty(info.fwVerOfDevice) || info.fwVerOfDevice == "-1.0.0")
                    {
                        continue;
                    }
                    _upgradeInfos[device.deviceType] = info;
                    var holder = new Border();
                    var block = new DeviceBlock(holder, info.fwVerOfDevice);
                    holder.Child = block;
                    block.DeviceNameTB.Text = device.deviceType;
                    block.DeviceTypeTB.Text = StringResources.DeviceView_Type + device.deviceType;
                    block.UpgradeIcon.Visibility = info.shouldFWUpgrade ? Visibility.Visible : Visibility.Collapsed;
                    DeviceBlockPanel.Children.Add(holder);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "RefreshDevicesAsync", "Failed for {0}", ex.Message);
            }
            finally
            {
                _isRefreshing = false;
            }
        }

        /// <summary>
        /// A block's "more" button (the block's Border is the target): the block, its device type and
        /// the MAC address of its Bluetooth device become the operated block, and the popup opens below
        /// the button, with the instruction and Q&amp;A buttons where the CMS list has their pages.
        /// </summary>
        private async void OnCheckMoreClicked(UIElement target)
        {
            if (!((target as Border)?.Child is DeviceBlock block) || _deviceList == null)
            {
                return;
            }
            string deviceType = block.DeviceTypeTB.Text.Replace(StringResources.DeviceView_Type, "");
            CMSDeviceList.Devicelist device = _deviceList.FirstOrDefault(d => d.deviceType == deviceType);
            BTDeviceBasicInfo btDevice = await DeviceUtility.Instance.FindBTDeviceAsync(deviceType);
            OperatingBTDeviceBlockInfo = new BlockInfo
            {
                blockUI = block,
                cmsDeviceList = new CMSDeviceList { devicelist = _deviceList },
                deviceType = deviceType,
                macAddr = btDevice?.macAddr
            };
            new Popup
            {
                PlacementTarget = block.CheckMoreBtn,
                StaysOpen = false,
                Child = new DeviceCheckMorePopup(_deviceList, deviceType, !string.IsNullOrEmpty(device?.guideUrl), !string.IsNullOrEmpty(device?.feedBackUrl)),
                IsOpen = true
            };
        }

        /// <summary>
        /// The user confirmed the upgrade: checking the device type again makes its files the
        /// connecting device's, then the device is flashed. The result arrives in OnUpgradeResult.
        /// </summary>
        private async void OnFWUpgradeClicked(string deviceType)
        {
            CMSDeviceList.Devicelist device = _deviceList?.FirstOrDefault(d => d.deviceType == deviceType);
            if (device == null)
            {
                return;
            }
            DeviceUpgradeInfo info = await Task.Run(() => DeviceFWUpgrade.Instance.GetDeviceUpgradeInfoAsync(device, false, false));
            if (info == null || !info.shouldFWUpgrade)
            {
                return;
            }
            _upgradeInfos[deviceType] = info;
            _upgradingDeviceType = deviceType;
            await Task.Run(() => DeviceManager.Instance.UpdateVersion(deviceType));
        }

        /// <summary>
        /// Raised on the SDK's thread. The watchdog gets the version the device now has and listens
        /// to the devices again; the list is read anew.
        /// </summary>
        private void OnUpgradeResult(bool isSuccess, int code, string text)
        {
            Logger.Instance.Info(ClassName, "OnUpgradeResult", "isSuccess={0}, code={1}, text={2}", isSuccess, code, text);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_upgradingDeviceType != null && _upgradeInfos.TryGetValue(_upgradingDeviceType, out DeviceUpgradeInfo info))
                {
                    MsgWnd.Instance.RefreshFwVersion(isSuccess ? info.fwVerOnServer : info.fwVerOfDevice);
                }
                _upgradingDeviceType = null;
                RefreshDevicesAsync();
            }));
        }

        /// <summary>
        /// A name another device block already shows is a collision; otherwise the operated block
        /// takes the name and the rename window closes. The name is shown only: no place keeps a
        /// device's name, so the next refresh shows the device type again.
        /// </summary>
        private void OnRenameButtonClicked(TextBox tb, string input)
        {
            var utility = new Utility.Utility();
            if (DeviceBlockPanel.Children.OfType<Border>().Select(holder => holder.Child).OfType<DeviceBlock>().Any(block => block != OperatingBTDeviceBlockInfo.blockUI && block.DeviceNameTB.Text == input))
            {
                utility.SetDeviceRenameWindow(DeviceRenameStatus.NameCollision);
                return;
            }
            if (OperatingBTDeviceBlockInfo.blockUI is DeviceBlock operated)
            {
                operated.DeviceNameTB.Text = input;
            }
            utility.SetDeviceRenameWindow(DeviceRenameStatus.Collapse);
        }
    }
}
