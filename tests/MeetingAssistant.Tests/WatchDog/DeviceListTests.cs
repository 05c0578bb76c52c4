/*
 * Parses device-info JSON with the watchdog's JsonHelper and decides, in IsListened, whether the
 * watchdog listens to each device. The device's PID, VID and usage page must each appear in the
 * lists of the shipped config file, and its VID and PID must also contain fixed hex codes. A
 * second test checks that the config's short and long key codes are different numbers and that
 * PID_JUST_DETECT can be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SmartMeetingWatchDog;
using Xunit;

namespace MeetingAssistant.Tests.WatchDog
{
    /// <summary>
    /// Device-info JSON as hclient.dll gives it, parsed by the watchdog's JsonHelper and matched
    /// against the shipped MeetingAssistantDaemon.exe.config lists the way
    /// MainWindow.StartListening does (MainWindow.xaml.cs:63-65, 340-366); the window itself is
    /// WPF and does not load here.
    /// </summary>
    public class DeviceListTests
    {
        /// <summary>
        /// Reads the value of the one add element with this key. Single throws when the key is
        /// missing or repeated, which fails the test.
        /// </summary>
        static string Setting(string key)
        {
            string config = typeof(JsonHelper).Assembly.Location + ".config";
            return XDocument.Load(config).Descendants("add").Single(e => (string)e.Attribute("key") == key).Attribute("value").Value;
        }

        static List<string> SettingList(string key)
        {
            // Entries are split on commas, empty ones are dropped and all are upper-cased, so
            // config lists and device values compare regardless of case.
            return Setting(key).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.ToUpper()).ToList();
        }

        /// <summary>
        /// The indexers throw if the JSON lacks PID, VID or UsagePage. The config lists are read
        /// again on every call.
        /// </summary>
        static bool IsListened(Dictionary<string, string> dic)
        {
            var pid = dic["PID"].ToUpper();
            var vid = dic["VID"].ToUpper();
            var usagePage = dic["UsagePage"].ToUpper();
            return SettingList("PID").Contains(pid) && SettingList("VID").Contains(vid) && SettingList("UsagePage").Contains(usagePage)
                && vid.Contains("17EF") && (pid.Contains("A03B") || pid.Contains("A03C") || pid.Contains("A047") || pid.Contains("A073"));
        }

        [Fact]
        public void HclientDeviceInfo_KeepsTheSmartKeyDevicesOnly()
        {
            string[] hclientInfo =
            {
                "{\"VID\":\"0x17ef\",\"PID\":\"0xa03b\",\"UsagePage\":\"0xff00\",\"Product\":\"Pocket\",\"SerialNumber\":\"SN01\"}",
                "{\"VID\":\"0x17EF\",\"PID\":\"0xA03B\",\"UsagePage\":\"0xFF61\"}",
                "{\"VID\":\"0x17EF\",\"PID\":\"0xA03C\",\"UsagePage\":\"0xFF00\"}",
                "{\"VID\":\"0x17EF\",\"PID\":\"0xA047\",\"UsagePage\":\"0xFF00\"}",
                "{\"VID\":\"0x17EF\",\"PID\":\"0xA073\",\"UsagePage\":\"0xFF00\"}",
                "{\"VID\":\"0x17EF\",\"PID\":\"0xA03B\",\"UsagePage\":\"0x000C\"}",
                "{\"VID\":\"0x046D\",\"PID\":\"0xC52B\",\"UsagePage\":\"0xFF00\"}",
            };

            var listened = hclientInfo.Select(JsonHelper.Json2StringDictionary).Where(IsListened).Select(d => d["PID"].ToUpper() + "/" + d["UsagePage"].ToUpper()).ToList();

            // The lower-case first entry passes after upper-casing. The 0x000C usage page and the
            // other vendor's device are left out, so five of the seven samples are kept.
            Assert.Equal(new[] { "0XA03B/0XFF00", "0XA03B/0XFF61", "0XA03C/0XFF00", "0XA047/0XFF00", "0XA073/0XFF00" }, listened);
            // The vendor id is parsed the way HcDll_GetDevInfo is called for MCP01.
            Assert.Equal(0x17EF, Convert.ToInt32(JsonHelper.Json2StringDictionary(hclientInfo[0])["VID"].ToUpper(), 16));
        }

        [Fact]
        public void ShippedConfig_KeyCodesAreDistinctNumbersAndJustDetectListParses()
        {
            // Both codes must parse as unsigned integers, or Convert throws.
            uint shortCode = Convert.ToUInt32(Setting("short_code"));
            uint longCode = Convert.ToUInt32(Setting("long_code"));

            Assert.NotEqual(shortCode, longCode);
            // Only that this list can be read and parsed is checked, not its content.
            Assert.NotNull(SettingList("PID_JUST_DETECT"));
        }
    }
}
