using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.VoiceEngine.Device
{
    public enum HidEventType
    {
        key_event,
    }

    public delegate void HidEventHandler(HidEventType evt, int value);

    /// <summary>
    /// Listens to the meeting devices (vendor 17EF, read page 0xFF00) through hclient.dll and
    /// raises each key code the device reports, such as 0xFE for the channel button.
    /// </summary>
    public class MeetingDeviceController
    {
        private const string ClassName = nameof(MeetingDeviceController);
        private static readonly object _sLock = new object();
        private static MeetingDeviceController _sInstance;
        private IntPtr _hidHandle = IntPtr.Zero;

        public event HidEventHandler HidEvent;

        [DllImport("hclient.dll")]
        private static extern IntPtr HcDll_New();

        [DllImport("hclient.dll")]
        private static extern int HcDll_Init(IntPtr handle);

        [DllImport("hclient.dll")]
        private static extern int HcDll_GetDeviceCount(IntPtr handle);

        [DllImport("hclient.dll")]
        private static extern IntPtr HcDll_GetDeviceInfo(IntPtr handle, int index);

        [DllImport("hclient.dll")]
        private static extern IntPtr HcDll_OpenReadDevice(IntPtr handle, int index, int reportId);

        [DllImport("hclient.dll")]
        private static extern IntPtr HcDll_ReadDevice(IntPtr handle, IntPtr deviceHandle);

        private MeetingDeviceController()
        {
        }

        public static MeetingDeviceController Instance
        {
            get
            {
                // The lock is taken only while no instance exists, and the second check stops two
                // threads that both passed the first from each creating one.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new MeetingDeviceController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// Opens the meeting devices present now, once, and reads each on its own task.
        /// </summary>
        public void Initial()
        {
            try
            {
                // A non-zero handle means an earlier call ran, so a second call opens nothing,
                // including devices attached since.
                if (_hidHandle != IntPtr.Zero)
                {
                    return;
                }
                _hidHandle = HcDll_New();
                HcDll_Init(_hidHandle);
                int count = HcDll_GetDeviceCount(_hidHandle);
                for (int i = 0; i < count; i++)
                {
                    // PtrToStringAnsi gives null for a zero pointer, which parses as an empty
                    // object and matches no device. Text that is not JSON throws, and the catch
                    // ends the scan of the remaining devices.
                    JObject info = JObject.Parse(Marshal.PtrToStringAnsi(HcDll_GetDeviceInfo(_hidHandle, i)) ?? "{}");
                    // The VID only has to contain 17EF in any case; the usage page must equal
                    // 0xFF00 as text, ignoring case.
                    if ((info["VID"]?.ToString().ToUpper().Contains("17EF") ?? false)
                        && string.Equals(info["UsagePage"]?.ToString(), "0xFF00", StringComparison.OrdinalIgnoreCase))
                    {
                        // A zero handle means the device could not be opened, and it is skipped
                        // without a log.
                        IntPtr device = HcDll_OpenReadDevice(_hidHandle, i, 1);
                        if (device != IntPtr.Zero)
                        {
                            // LongRunning asks for a dedicated thread, since each reader loops
                            // until an exception ends it.
                            Task.Factory.StartNew(() => ReadDevice(device), TaskCreationOptions.LongRunning);
                        }
                    }
                }
                // count is every device found, matched or not.
                Logger.Instance.Info(ClassName, "Initial", $"devices={count}");
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "Initial", e.Message);
            }
        }

        /// <summary>
        /// The device reports each key as a decimal string; no report yet reads as null.
        /// </summary>
        private void ReadDevice(IntPtr device)
        {
            try
            {
                while (true)
                {
                    // Zero means no report yet, so the loop polls every 100 ms.
                    IntPtr data = HcDll_ReadDevice(_hidHandle, device);
                    if (data == IntPtr.Zero)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    // Handlers run on this reader's thread. Text that is not a whole decimal
                    // number throws, which stops reading this device for good.
                    HidEvent?.Invoke(HidEventType.key_event, Convert.ToInt32(Marshal.PtrToStringAnsi(data)));
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "ReadDevice", e.Message);
            }
        }
    }
}
