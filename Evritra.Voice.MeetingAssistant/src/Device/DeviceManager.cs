/*
 * Finds the SDK and firmware files that DeviceFWUpgrade downloaded for a device type and uses them
 * through ConcretDevice.Instance to read the device's firmware version or start an update. The
 * paths come from DeviceFWUpgrade's static ConnectingDevice fields, so GetDeviceUpgradeInfoAsync
 * must have set them first. Both public methods block the calling thread with Thread.Sleep.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.MeetingAssistant.Device.EvritraMeetingDevices;
using Evritra.Voice.MeetingAssistant.Views.DeviceView.Data;
using NAudio.Utils;
using System;
using System.IO;
using System.IO.Ports;
using System.Security.Claims;
using System.Threading;
using System.Windows;

namespace Evritra.Voice.MeetingAssistant.Device
{
    /// <summary>
    ///   智慧物联设备管理
    /// </summary>
    class DeviceManager
    {
        private const string ClassName = "DeviceManager";

        /// <summary>
        ///   Singleton object
        /// </summary>
        private static DeviceManager _instance;
        private static object _lock = new object();

        private EvritraMeetingDevices.DeviceInterface devicesInstance;

        /// <summary>
        ///   Get an instance of DeviceManager class
        /// </summary>
        public static DeviceManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new DeviceManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private DeviceManager() { }

        /// <summary>
        /// Returns the firmware path inside the device-type folder, or an empty string when the
        /// folder or file is missing. If ConnectingDeviceFWFilePath is rooted, Path.Combine returns
        /// it unchanged. If it is empty, the result is the folder itself, which File.Exists
        /// rejects.
        /// </summary>
        private string GetFwPath(string deviceType)
        {
            var dir = MeetingAssistantSetting.Instance.GetDownloadedFWFolderPath();
            var deviceDir = Path.Combine(dir, deviceType);
            if (!Directory.Exists(deviceDir))
            {
                return "";
            }
            var fwPath = Path.Combine(deviceDir, DeviceFWUpgrade.ConnectingDeviceFWFilePath);
            if (!File.Exists(fwPath))
            {
                return "";
            }
            return fwPath;
        }

        /// <summary>
        /// Same lookup as GetFwPath, using ConnectingDeviceSDKFilePath.
        /// </summary>
        private string GetSDKPath(string deviceType)
        {
            var dir = MeetingAssistantSetting.Instance.GetDownloadedFWFolderPath();
            var deviceDir = Path.Combine(dir, deviceType);
            if (!Directory.Exists(deviceDir))
            {
                return "";
            }
            var sdkPath = Path.Combine(deviceDir, DeviceFWUpgrade.ConnectingDeviceSDKFilePath);
            if (!File.Exists(sdkPath))
            {
                return "";
            }
            return sdkPath;
        }
        private EvritraMeetingDevices.DeviceInterface GetDeviceInstance()
        {
            return ConcretDevice.Instance;
        }
  
        /// <summary>
        /// 通过已下载的SDK读取设备固件版本
        /// </summary>
        /// <param name="deviceList">服务器返回的设备信息</param>
        /// <returns></returns>
        public string VersionToStr(CMSDeviceList.Devicelist deviceList)
        {
            // Reads the version through the downloaded SDK and retries while the result is 0.0.0
            // or 0.0.0.0. It makes at most five reads, 200 ms apart, and then returns the last
            // value even if it is still zero. Returns an empty string when there is no device
            // instance or no SDK file.
            string deviceType = deviceList.deviceType;
            var devices = GetDeviceInstance();
            if (devices == null)
            {
                return "";
            }
            var SdkPath = GetSDKPath(deviceType);
            if (!File.Exists(SdkPath))
            {
                return "";
            }
            int i = 0;
            string version;
            do
            {
                i++;
                Thread.Sleep(200);
                version = devices.VersionToStr(SdkPath);
                Logger.Instance.Info(ClassName, "VersionToStr", $" read device's firmware version: {version}, i: {i}");
            } while ((i <= 4) && (version == "0.0.0" || version == "0.0.0.0")) ;

            return version;
        }

        /// <summary>
        /// Same check as in DeviceFWUpgrade (three or four parts, each 0–255), but a non-numeric
        /// part is caught and logged and gives false instead of throwing.
        /// </summary>
        private bool IsValidVersionStr(string version)
        {
            try
            {
                if (string.IsNullOrEmpty(version)) return false;
                string[] section = version.Split('.');
                if (section.Length < 3 || section.Length > 4) return false;
                foreach (var num in section)
                {
                    if (Int32.Parse(num) < 0 || Int32.Parse(num) > 255) return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "IsValidVersionStr", "Failed and error message: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts an update only when both the firmware and SDK files exist, and otherwise does
        /// nothing. It first sends the FWUpdate command through MsgWnd, waits 3 s, then passes both
        /// paths to the device instance.
        /// </summary>
        public void UpdateVersion(string deviceType)
        {                        
            var device = GetDeviceInstance();
            if (device == null)
            {
                return;
            }
            var fwPath = GetFwPath(deviceType);
            var sdkPath = GetSDKPath(deviceType);
            if (File.Exists(fwPath) && File.Exists(sdkPath))
            {
                MsgWnd.Instance.SendStatusData(MsgWnd.CmdToDevice.FWUpdate);
                // Pause for a while before update
                Thread.Sleep(3000);
                device.UpdateVersion(sdkPath, fwPath);
            }
        }
    }
}
