/*
 * Holds the state for one HID device: its OS handle and index, identifying strings, and a
 * background read task with the cancellation source that stops it. Defaults mark the device as
 * unopened (zero handle, index -1).
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SmartMeetingWatchDog
{

    public class HidDevice
    {
        public IntPtr hDevice { get; set; } = IntPtr.Zero; // handle to the HID device
        public int hidIndex { get; set; } = -1; // hid Index
        public Task readTask { get; set; } = null; // task for reading the HID device
        public string devType { get; set; } = "";
        public string vid { get; set; } = "";
        public string pid { get; set; } = "";
        public string usagePage { get; set; } = "";
        public string fwVersion { get; set; } = "";
        public string serialNum { get; set; } = "";
        /// <summary>
        /// A new source is created for each instance, so cancelling one device's read does not
        /// affect the others.
        /// </summary>
        public CancellationTokenSource cancelToken { get; set; } = new CancellationTokenSource();
    }

}
