using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Win32 calls of the program: window lookup and WM_COPYDATA messages between its processes,
    /// power notifications and the connection state.
    /// </summary>
    public static partial class NativeHelper
    {
        public const int WM_COPYDATA = 0x004A;
        public const int WM_DISPLAYCHANGE = 0x007E;
        public const int WM_POWERBROADCAST = 0x0218;
        public const int WM_DPICHANGED = 0x02E0;
        public const int WM_HOTKEY = 0x0312;

        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        public static Guid GUID_MONITOR_POWER_ON = new Guid("02731015-4510-4526-99E6-E5A17EBD1AEA");

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Data is the monitor state for GUID_MONITOR_POWER_ON: 0 off, 1 on, 2 dimmed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }

        /// <summary>
        /// lpData is an ANSI string and cbData its length in bytes with the terminator, as the
        /// watchdog and the updater send it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);

        [DllImport("user32.dll")]
        public static extern IntPtr RegisterSuspendResumeNotification(IntPtr hRecipient, int Flags);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendCopyData(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool WinInetGetConnectedState(out int lpdwFlags, int dwReserved);

        /// <summary>
        /// Sends text to a window of another process as WM_COPYDATA; PraseMessage reads it there.
        /// </summary>
        public static void SendMessage(int hWnd, string text)
        {
            var data = new COPYDATASTRUCT
            {
                dwData = IntPtr.Zero,
                lpData = text,
                cbData = Encoding.Default.GetBytes(text ?? "").Length + 1
            };
            SendCopyData(new IntPtr(hWnd), WM_COPYDATA, IntPtr.Zero, ref data);
        }

        /// <summary>
        /// The text of a WM_COPYDATA message; lParam is valid only while the message is handled.
        /// </summary>
        public static string PraseMessage(IntPtr lParam)
        {
            var data = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
            return data.lpData;
        }

        /// <summary>
        /// Asks wininet whether the machine is online; where wininet does not exist the network
        /// interfaces answer.
        /// </summary>
        public static bool InternetGetConnectedState(out int flags, int reserved)
        {
            try
            {
                return WinInetGetConnectedState(out flags, reserved);
            }
            catch (DllNotFoundException)
            {
                flags = 0;
                return NetworkInterface.GetIsNetworkAvailable();
            }
        }
    }
}
