/*
 * Writes a device broadcast header to unmanaged memory and hands it to the DeviceDetector
 * singleton as a WM_DEVICECHANGE message, recording what StateChanged raises. Arrival and removal
 * of a device interface raise true and false; other device types and other event codes raise
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Native;
using Xunit;

namespace MeetingAssistant.Tests.WatchDog
{
    /// <summary>
    /// WM_DEVICECHANGE as MainWindow.WndProc hands it on (MainWindow.xaml.cs:793-797): arrival and
    /// removal of a device interface restart listening through StateChanged.
    /// </summary>
    public class DeviceDetectorTests
    {
        /// <summary>
        /// Returns the values raised for one message. The handler is attached only for that call,
        /// and the memory is freed in every case.
        /// </summary>
        static List<bool> Send(int devType, int eventCode)
        {
            var raised = new List<bool>();
            Action<bool> handler = arrival => raised.Add(arrival);
            // The 12 bytes hold the DEV_BROADCAST_HDR fields in order: the size, the device type
            // and a reserved zero.
            IntPtr hdr = Marshal.AllocHGlobal(12);
            try
            {
                Marshal.WriteInt32(hdr, 0, 12);
                Marshal.WriteInt32(hdr, 4, devType);
                Marshal.WriteInt32(hdr, 8, 0);
                DeviceDetector.Instance.StateChanged += handler;
                // The event code goes in wParam and the header pointer in lParam, as Windows sends
                // WM_DEVICECHANGE.
                DeviceDetector.Instance.ProcessWinMessage((int)WinMessages.WM_DEVICECHANGE, (IntPtr)eventCode, hdr);
            }
            finally
            {
                DeviceDetector.Instance.StateChanged -= handler;
                Marshal.FreeHGlobal(hdr);
            }
            return raised;
        }

        [Fact]
        public void DeviceInterfaceArrivalAndRemoval_RaiseStateChanged_OtherKindsDoNot()
        {
            int deviceInterface = (int)DeviceType.DBT_DEVTYP_DEVICEINTERFACE;

            Assert.Equal(new[] { true }, Send(deviceInterface, 0x8000));
            Assert.Equal(new[] { false }, Send(deviceInterface, 0x8004));
            // The same arrival code raises nothing with a volume header, and the nodes-changed
            // code raises nothing even with a device-interface header.
            Assert.Empty(Send(2 /* DBT_DEVTYP_VOLUME */, 0x8000));
            Assert.Empty(Send(deviceInterface, 0x0007 /* DBT_DEVNODES_CHANGED */));
        }
    }
}
