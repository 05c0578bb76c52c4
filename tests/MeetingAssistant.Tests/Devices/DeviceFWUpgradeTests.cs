/*
 * Tests the program's firmware-upgrade lookup against the CloudServer fixture. The program's
 * internal types are reached by reflection on the program assembly, which the extern alias lets
 * this project reference next to its own Evritra.Voice.Common types. The constructor points
 * CuiBaseURL at the fixture and fetches an anonymous token. It then writes firmware and SDK files
 * to a per-instance temp folder and a device list naming them under a random device type. Dispose
 * undoes all of this and removes the downloaded folder for that type. Each test lists the device,
 * runs the lookup or an update, and checks the result, the downloaded files and the static paths
 * left on the upgrade type.
 */
extern alias MeetingAssistantExe;

using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Evritra.Voice.Common.Settings;
using MeetingAssistant.Tests.Cloud;
using Newtonsoft.Json.Linq;
using Xunit;
using CMSDevice = MeetingAssistantExe::Evritra.Voice.Common.CMSCloudAPI.CMSDevice;
using CMSDeviceList = MeetingAssistantExe::Evritra.Voice.MeetingAssistant.Views.DeviceView.Data.CMSDeviceList;

namespace MeetingAssistant.Tests.Devices
{
    /// <summary>
    /// The firmware check of DevicesView through DeviceFWUpgrade (internal to the program, so reached
    /// by reflection): the CMS stand-in lists a device type with its SDK and firmware, and the files
    /// are downloaded and kept only when their size and hash match the list. The device is a
    /// Bluetooth one, so no SDK is loaded to read its version.
    /// </summary>
    public class DeviceFWUpgradeTests : IClassFixture<CloudServer>, IDisposable
    {
        /// <summary>
        /// Resolved once from the assembly that holds CMSDevice; Assembly.GetType returns null for
        /// an unknown name, and every reflective call below would then throw.
        /// </summary>
        private static readonly Type UpgradeType = typeof(CMSDevice).Assembly.GetType("Evritra.Voice.MeetingAssistant.Device.DeviceFWUpgrade");
        /// <summary>
        /// Read before the constructor overwrites the setting, so Dispose can put back the value
        /// later test classes expect.
        /// </summary>
        private readonly string _oldCuiBaseURL = ConfigurationManager.AppSettings["CuiBaseURL"];
        /// <summary>
        /// A fresh eight-hex-character type per test instance keeps this test's list entry and
        /// downloaded folder apart from any other test's.
        /// </summary>
        private readonly string _deviceType = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "devices-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 4096 bytes of i*7 kept to its low byte, e.g. index 40 gives 280, stored as 24; the
        /// sequence is not symmetric, so reversing it keeps the size but changes the hash.
        /// </summary>
        private readonly byte[] _firmware = Enumerable.Range(0, 4096).Select(i => (byte)(i * 7)).ToArray();

        public DeviceFWUpgradeTests(CloudServer server)
        {
            // Set before the anonymous token request so that request and the later device-list
            // call use the fixture's address.
            CloudServer.SetAppSetting("CuiBaseURL", server.BaseUrl);
            // Both out values are discarded; only the returned token is kept.
            HttpRequestAgent.CuiToken = HttpRequestAgent.GetAccessTokenAnonymous(out _, out _);
            Directory.CreateDirectory(_temp);
            File.WriteAllBytes(Path.Combine(_temp, "fw.bin"), _firmware);
            // Five arbitrary bytes, not a loadable library, which the failed-update test relies
            // on.
            File.WriteAllBytes(Path.Combine(_temp, "sdk.dll"), new byte[] { 1, 2, 3, 4, 5 });
            // The entry names the local files by path, with 1.2.0 as firmware version and 1.0.2 as
            // SDK version, the values the first test expects back.
            File.WriteAllText(server.Devices, new JArray(new JObject
            {
                ["deviceType"] = _deviceType,
                ["version"] = "1.2.0",
                ["versionMemo"] = "fixes",
                ["dllversion"] = "1.0.2",
                ["firmware"] = Path.Combine(_temp, "fw.bin"),
                ["sdk"] = Path.Combine(_temp, "sdk.dll"),
            }).ToString());
        }

        public void Dispose()
        {
            CloudServer.SetAppSetting("CuiBaseURL", _oldCuiBaseURL);
            HttpRequestAgent.CuiToken = null;
            Directory.Delete(_temp, true);
            // An empty file name yields the device type's own downloaded folder, so removing it
            // stops a later run from finding files verified here.
            string downloaded = DownloadedPath("");
            if (Directory.Exists(downloaded))
            {
                Directory.Delete(downloaded, true);
            }
        }

        private string DownloadedPath(string fileName)
        {
            // Layout is the settings' downloaded-firmware folder, then the device type, then the
            // file name.
            return Path.Combine(MeetingAssistantSetting.Instance.GetDownloadedFWFolderPath(), _deviceType, fileName);
        }

        private async Task<CMSDeviceList.Devicelist> ListedDevice()
        {
            // Item1 of the returned tuple holds the parsed list; Single throws if this run's type
            // is missing or listed twice.
            return (await CMSDevice.Instance.GetDeviceListAsync()).Item1.devicelist.Single(d => d.deviceType == _deviceType);
        }

        /// <summary>
        /// DeviceFWUpgrade.Instance.GetDeviceUpgradeInfoAsync(device, isFirstTime: true, isBT: true).
        /// </summary>
        private static async Task<object> GetDeviceUpgradeInfoAsync(CMSDeviceList.Devicelist device)
        {
            object upgrade = UpgradeType.GetProperty("Instance").GetValue(null);
            // Arguments bind by position to the device, isFirstTime true and isBT true; Invoke
            // returns the task untyped, so it is awaited as Task.
            var task = (Task)UpgradeType.GetMethod("GetDeviceUpgradeInfoAsync").Invoke(upgrade, new object[] { device, true, true });
            await task;
            // The result type is not known here, so Result is read by reflection after the await
            // has completed the task.
            return task.GetType().GetProperty("Result").GetValue(task);
        }

        private static object Field(object info, string name)
        {
            // GetField without binding flags finds only public instance fields, so a wrong name
            // gives null and throws here.
            return info.GetType().GetField(name).GetValue(info);
        }

        private static string Connecting(string name)
        {
            // Static paths the upgrade records for the device about to be updated.
            return (string)UpgradeType.GetField(name, BindingFlags.Public | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public async Task VerifiedDownloadsGiveTheServersVersionsAndBecomeTheConnectingDevicesFiles()
        {
            object info = await GetDeviceUpgradeInfoAsync(await ListedDevice());

            Assert.NotNull(info);
            // The server's firmware and SDK versions come back from the list, and the SDK upgrade
            // is flagged.
            Assert.Equal(("1.2.0", "1.0.2", true), ((string)Field(info, "fwVerOnServer"), (string)Field(info, "sdkVerOnServer"), (bool)Field(info, "shouldSDKUpgrade")));
            // No SDK reads the Bluetooth device's version, so the readout is invalid and no
            // firmware upgrade is flagged.
            Assert.Equal((false, false), ((bool)Field(info, "isDeviceReadoutVerValid"), (bool)Field(info, "shouldFWUpgrade")));
            // The recorded paths point into the downloaded folder, not at the source files in the
            // temp folder.
            Assert.Equal(DownloadedPath("fw.bin"), Connecting("ConnectingDeviceFWFilePath"));
            Assert.Equal(_firmware, File.ReadAllBytes(DownloadedPath("fw.bin")));
            Assert.Equal(DownloadedPath("sdk.dll"), Connecting("ConnectingDeviceSDKFilePath"));
        }

        /// <summary>
        /// ConcretDevice.Instance.UpdateVersion(sdk, firmware) with an SDK file that is no library:
        /// the update fails, and the devices view hears so through ECallbackResult.
        /// </summary>
        [Fact]
        public void AnUpdateThatFailsIsReportedAsFailed()
        {
            Type deviceType = typeof(CMSDevice).Assembly.GetType("Evritra.Voice.MeetingAssistant.Device.EvritraMeetingDevices.ConcretDevice");
            // A blocking collection lets the test wait for a callback that may arrive on another
            // thread.
            var results = new System.Collections.Concurrent.BlockingCollection<bool>();
            Action<bool, int, string> report = (isSuccess, code, text) => results.Add(isSuccess);
            EventInfo resultEvent = deviceType.GetEvent("ECallbackResult");
            // The lambda's target and method are rebound to the event's own delegate type, since
            // an Action cannot be attached to an event of another type; the parameters must stay
            // bool, int, string.
            Delegate handler = Delegate.CreateDelegate(resultEvent.EventHandlerType, report.Target, report.Method);
            // A null target works only because the event is static.
            resultEvent.AddEventHandler(null, handler);
            try
            {
                object device = deviceType.GetProperty("Instance").GetValue(null);
                deviceType.GetMethod("UpdateVersion").Invoke(device, new object[] { Path.Combine(_temp, "sdk.dll"), Path.Combine(_temp, "fw.bin") });

                // Waits at most 30 seconds, so a missing callback fails the assert instead of
                // hanging the run.
                Assert.True(results.TryTake(out bool isSuccess, TimeSpan.FromSeconds(30)));
                Assert.False(isSuccess);
            }
            finally
            {
                // Removed in finally so the static event stops feeding this collection after the
                // test, even when an assert fails.
                resultEvent.RemoveEventHandler(null, handler);
            }
        }

        [Fact]
        public async Task AFirmwareOfTheListedSizeButAnotherHashIsDeletedAndNoInfoIsGiven()
        {
            // Fetched before the file is rewritten, so the listed entry still describes the
            // original bytes while the download receives the reversed ones.
            CMSDeviceList.Devicelist device = await ListedDevice();
            File.WriteAllBytes(Path.Combine(_temp, "fw.bin"), Enumerable.Reverse(_firmware).ToArray());

            // A hash mismatch yields null info and removes the bad firmware download, while the
            // matching SDK download stays.
            Assert.Null(await GetDeviceUpgradeInfoAsync(device));
            Assert.False(File.Exists(DownloadedPath("fw.bin")));
            Assert.True(File.Exists(DownloadedPath("sdk.dll")));
        }
    }
}
