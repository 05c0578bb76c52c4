/*
 * Queries the local Bluetooth radio and the remembered or connected Bluetooth devices through
 * P/Invoke, each query on a thread-pool task. Both queries follow the Win32 find pattern: fill a
 * search struct whose dwSize is its marshalled size, get a find handle, read results, then close
 * every handle opened. Failures, including a missing DLL, are logged and become false or null
 * instead of exceptions. The private structs mirror the native layouts field for field, so their
 * order and sizes must not change.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Evritra.Voice.Common;

namespace Evritra.Voice.MeetingAssistant.Utility
{
    /// <summary>
    /// Bluetooth state and devices of this computer, through the Windows Bluetooth API (bthprops.cpl).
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
            // The native calls block, so they run on a thread-pool thread and the device view can
            // await them from the UI thread.
            return Task.Run(() =>
            {
                try
                {
                    // dwSize must hold the unmanaged size of the struct, which Marshal.SizeOf
                    // gives, not the managed size.
                    var search = new BLUETOOTH_FIND_RADIO_PARAMS { dwSize = Marshal.SizeOf(typeof(BLUETOOTH_FIND_RADIO_PARAMS)) };
                    IntPtr find = BluetoothFindFirstRadio(ref search, out IntPtr radio);
                    // A zero find handle means no radio was found, and then no handle is open that
                    // needs closing.
                    if (find == IntPtr.Zero)
                    {
                        return false;
                    }
                    // Only the first radio found is checked; no later adapter is looked at.
                    bool enabled = BluetoothIsConnectable(radio);
                    // The radio handle and the search handle are separate: the radio closes with
                    // CloseHandle, the search with BluetoothFindRadioClose.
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

        /// <summary>
        /// The first paired or connected Bluetooth device whose name contains the device type, with
        /// its name and MAC address ("AA:BB:CC:DD:EE:FF"); null when there is none or no API.
        /// </summary>
        internal Task<BTDeviceBasicInfo> FindBTDeviceAsync(string deviceType)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Remembered and connected devices are listed from the stored state;
                    // fIssueInquiry stays false, so no new scan starts, and hRadio zero covers all
                    // radios.
                    var search = new BLUETOOTH_DEVICE_SEARCH_PARAMS { dwSize = Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_SEARCH_PARAMS)), fReturnRemembered = true, fReturnConnected = true };
                    // The API fills this same struct for the first and for each next device, so
                    // its dwSize is kept between calls.
                    var device = new BLUETOOTH_DEVICE_INFO { dwSize = Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_INFO)) };
                    IntPtr find = BluetoothFindFirstDevice(ref search, ref device);
                    if (find == IntPtr.Zero)
                    {
                        return null;
                    }
                    try
                    {
                        do
                        {
                            // A case-sensitive substring test: "X" matches a name "X Pro", an
                            // empty deviceType matches the first named device, and a null one
                            // throws inside Contains and ends in the catch.
                            if (device.szName != null && device.szName.Contains(deviceType))
                            {
                                // The address sits in the low six bytes, and GetBytes yields them
                                // least significant first on little-endian Windows. Example:
                                // 0x0000AABBCCDDEEFF gives FF EE DD CC BB AA, reversed AA BB CC DD
                                // EE FF, then "AA-BB-CC-DD-EE-FF" becomes "AA:BB:CC:DD:EE:FF".
                                byte[] address = BitConverter.GetBytes(device.Address);
                                Array.Reverse(address, 0, 6);
                                return new BTDeviceBasicInfo { deviceName = device.szName, deviceType = deviceType, macAddr = BitConverter.ToString(address, 0, 6).Replace('-', ':') };
                            }
                        } while (BluetoothFindNextDevice(find, ref device));
                    }
                    finally
                    {
                        // Runs on the match's early return and on exceptions too, so the search
                        // handle is always closed once opened.
                        BluetoothFindDeviceClose(find);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "FindBTDeviceAsync", "Failed for {0}", ex.Message);
                    return null;
                }
            });
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct BLUETOOTH_DEVICE_SEARCH_PARAMS
        {
            public int dwSize;
            /// <summary>
            /// Each bool marshals as a four-byte Win32 BOOL by default, matching the native layout.
            /// </summary>
            public bool fReturnAuthenticated;
            public bool fReturnRemembered;
            public bool fReturnUnknown;
            public bool fReturnConnected;
            public bool fIssueInquiry;
            public byte cTimeoutMultiplier;
            public IntPtr hRadio;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BLUETOOTH_DEVICE_INFO
        {
            public int dwSize;
            public ulong Address;
            public uint ulClassofDevice;
            public bool fConnected;
            public bool fRemembered;
            public bool fAuthenticated;
            // stLastSeen and stLastUsed, two SYSTEMTIMEs.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public ushort[] stLastSeenAndUsed;
            /// <summary>
            /// With CharSet.Unicode this is a fixed 248-character UTF-16 buffer inside the struct,
            /// read up to its first null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
            public string szName;
        }

        [DllImport("bthprops.cpl", SetLastError = true)]
        private static extern IntPtr BluetoothFindFirstDevice(ref BLUETOOTH_DEVICE_SEARCH_PARAMS pbtsp, ref BLUETOOTH_DEVICE_INFO pbtdi);

        [DllImport("bthprops.cpl", SetLastError = true)]
        private static extern bool BluetoothFindNextDevice(IntPtr hFind, ref BLUETOOTH_DEVICE_INFO pbtdi);

        [DllImport("bthprops.cpl", SetLastError = true)]
        private static extern bool BluetoothFindDeviceClose(IntPtr hFind);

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
