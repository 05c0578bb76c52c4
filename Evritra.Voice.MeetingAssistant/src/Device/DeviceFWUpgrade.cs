/*
 * Decides whether a connected device needs an SDK or firmware upgrade and prepares the files for
 * it. GetDeviceUpgradeInfoAsync takes the server's entry for the device and compares the server
 * SDK version with a fixed local one. It then downloads the SDK and firmware into a
 * per-device-type folder and checks each by size and hash. The resulting paths are stored in
 * static fields, which DeviceManager later reads to read the device version and flash the device.
 * The device's current version is read through that SDK, or for MCP01 devices polled through
 * MsgWnd, and callers get a DeviceUpgradeInfo, or null when a download, a check or a parse fails.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Linq;
using Evritra.Voice.Common;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.MeetingAssistant.Views.DeviceView.Data;
using Evritra.Voice.MeetingAssistant.Device;
using Evritra.Voice.MeetingAssistant.Device.EvritraMeetingDevices;

namespace Evritra.Voice.MeetingAssistant.Device
{  
    /// <summary>
    /// Result of GetDeviceUpgradeInfoAsync; version strings stay empty when the server or device
    /// supplies none.
    /// </summary>
    class DeviceUpgradeInfo
    {
        public string deviceType;
        public string fwVerOnServer;
        public string fwVerOfDevice;
        /// <summary>
        /// True only when the version read back from the device has three or four dot-separated
        /// parts, each 0–255; shouldFWUpgrade is only computed when this is true.
        /// </summary>
        public bool isDeviceReadoutVerValid;
        public string sdkVerOnServer;
        public bool shouldSDKUpgrade;
        public bool shouldFWUpgrade;
        public string versionMemo;
    }
    /// <summary>
    ///   固件升级类
    /// </summary>
    class DeviceFWUpgrade
    {
        /// <summary>
        ///   当前连接设备类型
        /// </summary>
        public static string ConnectingDeviceType = "";
        /// <summary>
        ///   当前连接设备对应的SDK升级文件路径
        /// </summary>
        public static string ConnectingDeviceSDKFilePath = "";
        /// <summary>
        ///   当前连接设备对应的固件升级文件路径
        /// </summary>
        public static string ConnectingDeviceFWFilePath = "";

        public bool ShouldSDKUpgrade;
        public bool ShouldFWUpgrade;

        private const string ClassName = "DeviceFWUpgrade";

        /// <summary>
        ///   Singleton object
        /// </summary>
        private static DeviceFWUpgrade _instance;
        private static object _lock = new object();

        /// <summary>
        ///   Get an instance of DeviceFWUpgrade class
        /// </summary>
        public static DeviceFWUpgrade Instance
        {
            // Double-checked locking: the outer null test skips the lock once the instance exists,
            // and the inner test stops two threads that both passed the first test from creating
            // two instances.
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new DeviceFWUpgrade();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Compared with the server's dllversion as System.Version values: a server value of 1.0.2
        /// makes shouldSDKUpgrade true, while 1.0.1 leaves it false.
        /// </summary>
        private readonly string LOCAL_SDK_VER = "1.0.1";

        private DeviceFWUpgrade()
        {

        }   
        /// <summary>
        /// Downloads url to output and treats the download as stalled when no progress event
        /// arrives within timeout. The stall clock starts only at the first progress event, so
        /// until then the loop keeps waiting in 1-second steps for the task to end. Failures are
        /// logged, not thrown, and a stalled or failed download has its partial file deleted.
        /// </summary>
        private async Task DownloadFile(string url, string output, TimeSpan timeout)
        {
            using (WebClient wcl = new WebClient())
            {
                // Sends the credentials of the current Windows security context to the server.
                wcl.Credentials = CredentialCache.DefaultNetworkCredentials;

                DateTime? lastReceived = null;
                wcl.DownloadProgressChanged += (o, e) =>
                {
                    lastReceived = DateTime.Now;
                };

                var download = wcl.DownloadFileTaskAsync(url, output);

                while (!lastReceived.HasValue || DateTime.Now - lastReceived < timeout)
                {
                    // Wakes at least once a second so the stall check runs even while the download
                    // task is pending.
                    await Task.WhenAny(Task.Delay(1000), download);
                    if (download.IsCompleted || download.IsCanceled || download.Exception != null)
                    {
                        Logger.Instance.Info(ClassName, "DownloadFile", $" download.IsCompleted: {download.IsCompleted}, download.IsCanceled: " + $"{download.IsCanceled}");
                        break;
                    }
                }

                var exception = download.Exception;
                // The loop exits with the task neither completed nor faulted only when the stall
                // timeout expired, so that case is handled as a cancellation.
                var cancelled = !download.IsCompleted && exception == null;


                if (cancelled)
                {
                    wcl.CancelAsync();
                    Logger.Instance.Info(ClassName, "DownloadFile", " CancelAsync() invoked");
                }

                if (cancelled || exception != null)
                {
                    // A delete that throws is retried up to 10 times, one second apart, and then
                    // abandoned without raising an error.
                    int fails = 0;
                    while (true)
                    {
                        try
                        {
                            File.Delete(output);
                            break;
                        }
                        catch
                        {
                            fails++;
                            if (fails >= 10)
                            {
                                break;
                            }
                            await Task.Delay(1000);
                        }
                    }
                }

                if (exception != null)
                {
                    Logger.Instance.Error(ClassName, "DownloadFile", "Failed to download file {0}", exception.Message);
                }
                if (cancelled)
                {
                    Logger.Instance.Error(ClassName, "DownloadFile", $"Failed to download file (timeout reached: {timeout})");
                }
            }
        }
        /// <summary>
        /// Runs DownloadFile with a 30-second stall timeout. It returns false for an empty URL or
        /// when DownloadFile throws. Because DownloadFile logs failures instead of throwing,
        /// callers check the file with IsFileVerified afterwards. A malformed URL throws from the
        /// Uri constructor, which sits outside the try block.
        /// </summary>
        private async Task<bool> DownloadFileAsync(string fileUrlStr, string outputFilePath)
        {
            var wc = new WebClient();
            if (string.IsNullOrEmpty(fileUrlStr))
            {
                return false;
            }
            var fileUrl = new Uri(fileUrlStr);
            try
            {
                await DownloadFile(fileUrlStr, outputFilePath, TimeSpan.FromSeconds(30));
                return true;
            }
            catch(Exception e)
            {
                Logger.Instance.Error(ClassName, "DownloadFileAsync", "Failed and error message is {0}", e.Message);
                return false;
            }          
        }
        /// <summary>
        /// Ensures the firmware file for this entry is on disk and matches the server's size and
        /// hash, reusing an existing copy before downloading. On success ConnectingDeviceFWFilePath
        /// holds the path. A failed download clears it; a download that fails the check returns
        /// false and leaves the field unchanged.
        /// </summary>
        private async Task<bool> UpgradeFWAsync(CMSDeviceList.Devicelist deviceList)
        {
            var fileUrl = new Uri(deviceList.downLoadUrl);
            // The last segment of the URL path becomes the local file name.
            var fileName = fileUrl.Segments.LastOrDefault();
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            string hashOnServer = deviceList.fileMD5;
            var savedFilePath = GetUpgradeFilePath(deviceList.deviceType, fileName);
            var fileSize = deviceList.fileSize;
            if (IsFileVerified(savedFilePath, hashOnServer, fileSize))
            {
                ConnectingDeviceFWFilePath = savedFilePath;
                Logger.Instance.Info(ClassName, "UpgradeFWAsync", " FW already exists and verified, deviceType: " + deviceList.deviceType);
                return true;
            }

            // 下载新固件
            var successed = await DownloadFileAsync(deviceList.downLoadUrl, savedFilePath);
            if (!successed)
            {
                ConnectingDeviceFWFilePath = "";
                Logger.Instance.Info(ClassName, "UpgradeFWAsync", " FW download failed, deviceType: " + deviceList.deviceType);
                return false;
            }

            // 校验文件是否下载完整
            if (IsFileVerified(savedFilePath, hashOnServer, fileSize))
            {
                ConnectingDeviceFWFilePath =  savedFilePath;
                Logger.Instance.Info(ClassName, "UpgradeFWAsync", " FW download successfully, deviceType: " + deviceList.deviceType);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as UpgradeFWAsync for the SDK file, using the entry's dll fields and
        /// ConnectingDeviceSDKFilePath. A null or empty SDK URL returns false, which makes
        /// GetDeviceUpgradeInfoAsync return null.
        /// </summary>
        private async Task<bool> UpgradeSDKAsync(CMSDeviceList.Devicelist deviceList)
        {
            if (deviceList.dllDownLoadUrl == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(deviceList.dllDownLoadUrl as string))
            {
                return false;
            }
            var fileUrl = new Uri(deviceList.dllDownLoadUrl as string);
            var fileName = fileUrl.Segments.LastOrDefault();
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            var hashOnServer = deviceList.dllfileMD5 as string;
            var savedFilePath = GetUpgradeFilePath(deviceList.deviceType, fileName);
            var fileSize = deviceList.dllfileSize;
            if (IsFileVerified(savedFilePath, hashOnServer, fileSize))
            {
                ConnectingDeviceSDKFilePath = savedFilePath;
                return true;
            }
            // 下载新SDK
            var successed = await DownloadFileAsync(deviceList.dllDownLoadUrl as string, savedFilePath);
            if (!successed)
            {
                ConnectingDeviceSDKFilePath =  "";
                return false;
            }
            // 校验文件是否下载完整
            if(IsFileVerified(savedFilePath, hashOnServer, fileSize))
            {
                ConnectingDeviceSDKFilePath = savedFilePath;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts a file only if it exists, its length equals the server size and its SHA-256
        /// string equals hashOnServer exactly (case-sensitive). An existing file that fails either
        /// test is deleted, so a mismatch forces a fresh download next time.
        /// </summary>
        private bool IsFileVerified(string savedFilePath, string hashOnServer, long sizeOnServer)
        {
            if (File.Exists(savedFilePath))
            {
                var file = new FileInfo(savedFilePath);
                if (file.Length == sizeOnServer)
                {
                    var fileHash = MeetingAssistantSetting.Instance.SHA256OnFile(savedFilePath);
                    if (hashOnServer == fileHash)
                    {
                        return true;
                    }
                }

                // 下载失败，删除对应的文件
                File.Delete(savedFilePath);
            }
            return false;
        }

        /// <summary>
        /// Builds downloadFolder/deviceType/fileName and creates the device-type folder when
        /// needed; DeviceManager looks for the files in the same folder.
        /// </summary>
        private string GetUpgradeFilePath(string deviceType, string fileName)
        {
            // 1. 创建设备文件夹
            var dir = MeetingAssistantSetting.Instance.GetDownloadedFWFolderPath();
            var deviceDir = Path.Combine(dir, deviceType);
            if (!Directory.Exists(deviceDir))
            {
                Directory.CreateDirectory(deviceDir);
            }

            return Path.Combine(deviceDir, fileName);
        }

        /// <summary>
        /// Builds the upgrade decision for one server device entry. MCP01 devices go to
        /// GetPocketInfo and skip all downloads. For other devices the SDK and firmware are fetched
        /// before the device version is read, because that read goes through the downloaded SDK.
        /// With isBT the read is skipped and -1.0.0 remains, which fails validation and so yields
        /// no firmware upgrade. Returns null when a download or check fails or any step throws,
        /// including on a version string that System.Version or Int32.Parse rejects.
        /// </summary>
        public async Task<DeviceUpgradeInfo> GetDeviceUpgradeInfoAsync(CMSDeviceList.Devicelist deviceList, bool isFirstTime, bool isBT)
        { 
            // "-1.0.0" marks an unknown device version; it is never compared as a Version.
            string fwVerOfDevice = "-1.0.0";
            try
            {
                DeviceUpgradeInfo info = new DeviceUpgradeInfo
                {
                    sdkVerOnServer = "",
                    fwVerOnServer = "",
                    fwVerOfDevice = "",                    
                    shouldFWUpgrade = false,
                    shouldSDKUpgrade = false,
                    deviceType = "",
                    versionMemo = "",
                };
                info.deviceType = deviceList.deviceType;
                info.versionMemo = deviceList.versionMemo;
                if (info.deviceType == "MCP01")
                {
                    info = await GetPocketInfo(info, isFirstTime, isBT);
                    return info;
                }
                var sdkVerOnServer = deviceList.dllversion as string;
                // No SDK version from the server means no SDK upgrade, and sdkVerOnServer stays
                // empty.
                if (string.IsNullOrEmpty(sdkVerOnServer))
                {
                    info.shouldSDKUpgrade = false;
                }
                else
                {
                    var _sdkVerOnServer = new System.Version(sdkVerOnServer);
                    var _sdkVerOfLocal = new System.Version(LOCAL_SDK_VER);
                    info.shouldSDKUpgrade = _sdkVerOnServer > _sdkVerOfLocal;
                    info.sdkVerOnServer = sdkVerOnServer;
                }

                var fwVerOnServerStr = deviceList.version;
                // Without a server firmware version nothing is downloaded, and the info returns
                // with only the SDK decision set.
                if (string.IsNullOrEmpty(fwVerOnServerStr))
                {
                    return info;
                }
                else
                {
                    var _fwVerOnServer = new System.Version(fwVerOnServerStr);

                    // 1. SDK先下载
                    var sdkSuccess = await UpgradeSDKAsync(deviceList);
                    if (!sdkSuccess)
                    {
                        return null;
                    }

                    // 2. 固件后下载
                    var fwSuccess = await UpgradeFWAsync(deviceList);
                    if (!fwSuccess)
                    {
                        return null;
                    }

                    // 3. Check FW version of device
                    if (!isBT)
                    {
                        fwVerOfDevice = DeviceManager.Instance.VersionToStr(deviceList);
                    }

                    // -1.0.0 fails here because its first part, -1, is below 0; the empty string
                    // that VersionToStr returns on failure also fails, while 2.0.5 passes.
                    if (!IsValidVersionStr(fwVerOfDevice))
                    {
                        fwVerOfDevice = "-1.0.0";
                        info.isDeviceReadoutVerValid = false;
                    }
                    else
                    {
                        info.isDeviceReadoutVerValid = true;
                    }
                    info.fwVerOfDevice = fwVerOfDevice;

                    if (info.isDeviceReadoutVerValid)
                    {
                        // Example: server 2.1.0 and device 2.0.5 give true; equal versions or a
                        // newer device give false.
                        info.shouldFWUpgrade = (_fwVerOnServer > new System.Version(fwVerOfDevice)) && (fwVerOfDevice != "-1.0.0") && (fwVerOnServerStr != "-1.0.0");
                    }
                    else
                    {
                        info.shouldFWUpgrade = false;
                    }
                    info.fwVerOnServer = fwVerOnServerStr;
                }

                return info;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "GetDeviceUpgradeInfoAsync", "Failed and error message is " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads an MCP01 device's firmware version by polling MsgWnd.Instance.Pocket_Version until
        /// it is non-empty, then clears that value so a later read does not pick up the old reply.
        /// Over Bluetooth it returns info unchanged. Neither path sets shouldFWUpgrade, so it keeps
        /// its initial false.
        /// </summary>
        private async Task<DeviceUpgradeInfo> GetPocketInfo(DeviceUpgradeInfo info, bool isFirstTime, bool isBT)
        {
            if (isBT)
            {
                return info;
            }
            info.fwVerOfDevice = "";
            int count = 0;
            string version = "";
            if (isFirstTime)
            {
                // First connection: the request is re-sent on every pass, and after 21 passes 500
                // ms apart (about 10.5 s) the version stays empty.
                do
                {
                    MsgWnd.Instance.GetDevFwVersion();
                    Logger.Instance.Info(ClassName, "GetDeviceUpgradeInfoAsync", ", pocket device, isFirstTime: start GetDevFwVersion(), " + $"count = {count}, version = {version}");
                    await Task.Delay(500);
                    count++;
                    version = MsgWnd.Instance.Pocket_Version;
                    if (version != "")
                    {
                        MsgWnd.Instance.Pocket_Version = "";
                        Logger.Instance.Info(ClassName, "GetDeviceUpgradeInfoAsync", $", pocket device, isFirstTime: count = {count}, version = {version}");
                        break;
                    }                    
                } while (count <= 20);
                info.fwVerOfDevice = version;
            }
            else
            {
                Logger.Instance.Info(ClassName, "GetDeviceUpgradeInfoAsync", ", pocket device, not first time, start GetDevFwVersion()");
                // Later reads clear any stale reply first, send the request once, then poll 11
                // times 400 ms apart (about 4.4 s).
                MsgWnd.Instance.Pocket_Version = "";
                MsgWnd.Instance.GetDevFwVersion();
                do
                {
                    await Task.Delay(400);
                    count++;
                    version = MsgWnd.Instance.Pocket_Version;
                    Logger.Instance.Info(ClassName, "GetDeviceUpgradeInfoAsync", $", pocket device, not first time: count = {count}, version = {version}");
                    if (version != "")
                    {
                        MsgWnd.Instance.Pocket_Version = "";
                        Logger.Instance.Info(ClassName, "GetDeviceUpgradeInfoAsync", $", pocket device, not first time: count = {count}, version = {version}");
                        break;
                    }                    
                } while (count <= 10);
                info.fwVerOfDevice = version;
            }
            return info;
        }
        /// <summary>
        /// Accepts three or four dot-separated parts, each 0–255, e.g. 2.0.5 or 1.2.3.4. A
        /// non-numeric part makes Int32.Parse throw, and the caller's catch turns that into a null
        /// result.
        /// </summary>
        private bool IsValidVersionStr(string version)
        {
            if (string.IsNullOrEmpty(version)) return false;
            if (!version.Contains(".")) return false;
            string[] section = version.Split('.');
            if (section.Length < 3 || section.Length > 4) return false;
            foreach (var num in section)
            {
                if (Int32.Parse(num) < 0 || Int32.Parse(num) > 255) return false;
            }

            return true;
        }
    }
}
