using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Native;
using SmartMeetingWatchDog;
using Xunit;

namespace MeetingAssistant.Tests.WatchDog
{
    /// <summary>
    /// The WM_COPYDATA payload MainWindow.HandleHidKey and SendMsg build for a key press
    /// (MainWindow.xaml.cs:544-553, 611-628), read back the way the receiving window reads it.
    /// App.SmartKeyOp is an enum inside the WPF App class, which cannot be boxed here; its number
    /// stands in, as Newtonsoft writes enums as numbers.
    /// </summary>
    public class SmartKeyMessageTests
    {
        [Theory]
        [InlineData("short", "{\"smart_key\":3,\"press_type\":\"short\"}")]
        [InlineData("long", "{\"smart_key\":3,\"press_type\":\"long\"}")]
        public void SmartKeyPress_ReachesTheAppAsMessage1WithJson(string pressType, string expected)
        {
            Dictionary<string, object> dicCmd = new Dictionary<string, object>();
            dicCmd["smart_key"] = (int)App.SmartKeyOption.LaunchMeetingAssitant;
            dicCmd["press_type"] = pressType;
            string data = JsonHelper.ToJson(dicCmd);

            var cpd = new NativeHelpers.COPYDATASTRUCT();
            cpd.dwData = (IntPtr)(int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_SMART_KEY;
            cpd.lpData = data;
            cpd.cbData = System.Text.Encoding.Default.GetBytes(data).Length + 1;
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(cpd));
            try
            {
                Marshal.StructureToPtr(cpd, lParam, false);
                var received = (NativeHelpers.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeHelpers.COPYDATASTRUCT));

                Assert.Equal(1, (int)received.dwData);
                Assert.Equal(expected, received.lpData);
                Assert.Equal(expected.Length + 1, received.cbData);
                Marshal.DestroyStructure(lParam, typeof(NativeHelpers.COPYDATASTRUCT));
            }
            finally
            {
                Marshal.FreeHGlobal(lParam);
            }
        }

        [Fact]
        public void ADateWrittenByToJsonIsReadBackByFromJson()
        {
            var sent = new Dictionary<string, DateTime> { ["time"] = new DateTime(2024, 5, 6, 7, 8, 9, 123) };

            var read = JsonHelper.FromJson<Dictionary<string, DateTime>>(JsonHelper.ToJson(sent));

            Assert.Equal(sent["time"], read["time"]);
        }
    }
}
