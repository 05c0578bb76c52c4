/*
 * Holds the state of one HID device: its handle, index, vendor, product and usage-page
 * identifiers, firmware version, serial number, and a read task with its own cancellation source.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Evritra.Voice.MeetingAssistant.Device
{
    /// <summary>
    ///  只针对做hid设备 第二代智慧物联SDK
    /// </summary>
    public class HidDevice
    {
        public Task readTask { get; set; }
        /// <summary>
        /// The handle and index start at IntPtr.Zero and -1 until assigned.
        /// </summary>
        public IntPtr hDevice { get; set; } = IntPtr.Zero;
        public int hidIndex { get; set; } = -1;
        public string devType { get; set; } = "";
        public string vid { get; set; } = "";
        public string pid { get; set; } = "";
        public string usagePage { get; set; } = "";
        public string fwVersion { get; set; } = "";
        public string serialNum { get; set; } = "";
        public CancellationTokenSource cancelToken { get; set; } = new CancellationTokenSource();
    }
}
