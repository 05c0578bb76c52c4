using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Evritra.Voice.Common;

namespace Evritra.Voice.MeetingAssistant.Utility
{
    /// <summary>
    /// Bluetooth state of this computer, through the Windows Bluetooth API (bthprops.cpl).
    /// </summary>
    public class DeviceUtility
    {
        private const string ClassName = nameof(DeviceUtility);

        public static DeviceUtility Instance { get; } = new DeviceUtility();

        /// <summary>
        /// True when a local Bluetooth radio exists and is switched on (it accepts connections).
        /// Where the API is missing, or no radio answers, Bluetooth counts as off.
        /// </summary>
        public Task<bool> IsBTEnabledAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    var search = new BLUETOOTH_FIND_RADIO_PARAMS { dwSize = Marshal.SizeOf(typeof(BLUETOOTH_FIND_RADIO_PARAMS)) };
                    IntPtr find = BluetoothFindFirstRadio(ref search, out IntPtr radio);
                    if (find == IntPtr.Zero)
                    {
                        return false;
                    }
                    bool enabled = BluetoothIsConnectable(radio);
                    CloseHandle(radio);
                    BluetoothFindRadioClose(find);
                    return enabled;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "IsBTEnabledAsync", "Failed for {0}", ex.Message);
                    return false;
                }
            });
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct BLUETOOTH_FIND_RADIO_PARAMS
        {
            public int dwSize;
        }

        [DllImport("bthprops.cpl", SetLastError = true)]
        private static extern IntPtr BluetoothFindFirstRadio(ref BLUETOOTH_FIND_RADIO_PARAMS pbtfrp, out IntPtr phRadio);

        [DllImport("bthprops.cpl", SetLastError = true)]
        private static extern bool BluetoothFindRadioClose(IntPtr hFind);

        [DllImport("bthprops.cpl", SetLastError = true)]
        private static extern bool BluetoothIsConnectable(IntPtr hRadio);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
