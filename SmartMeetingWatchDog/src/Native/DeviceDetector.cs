/*
 * RegisterNotificationFor records the device type and registers the window for device-interface
 * notifications. The window's message handler must pass each message to ProcessWinMessage, which
 * checks the message and type against the recorded value. UnRegister releases the notification
 * handle and clears it, so a second call does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Native
{
    /// <summary>
    /// Registers a window for device-change notifications and turns its WM_DEVICECHANGE messages
    /// into StateChanged(true) on arrival and StateChanged(false) on removal.
    /// </summary>
    public class DeviceDetector
    {
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x0;
        private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x4;

        public static DeviceDetector Instance { get; } = new DeviceDetector();

        public event Action<bool> StateChanged;

        private IntPtr notificationHandle = IntPtr.Zero;
        /// <summary>
        /// Until a registration, ProcessWinMessage compares messages against this default type.
        /// </summary>
        private DeviceType registeredType = DeviceType.DBT_DEVTYP_DEVICEINTERFACE;

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            /// <summary>
            /// This is a one-character placeholder for the variable-length device name, left empty
            /// in the filter. With sequential layout, Marshal.SizeOf gives 4+4+4+16+2 = 30 bytes,
            /// padded to 32.
            /// </summary>
            public short dbcc_name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, int flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        public void RegisterNotificationFor(IntPtr hwnd, DeviceType deviceType)
        {
            registeredType = deviceType;
            // The class guid stays empty because DEVICE_NOTIFY_ALL_INTERFACE_CLASSES reports every
            // interface class regardless of it.
            var filter = new DEV_BROADCAST_DEVICEINTERFACE { dbcc_devicetype = (int)deviceType };
            filter.dbcc_size = Marshal.SizeOf(filter);
            // The filter is marshalled into unmanaged memory because the import takes a raw
            // pointer. The buffer is freed once the registration call returns.
            IntPtr buffer = Marshal.AllocHGlobal(filter.dbcc_size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                // On failure the handle is IntPtr.Zero, which UnRegister then skips.
                notificationHandle = RegisterDeviceNotification(hwnd, buffer, DEVICE_NOTIFY_WINDOW_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public void UnRegister()
        {
            if (notificationHandle != IntPtr.Zero)
            {
                UnregisterDeviceNotification(notificationHandle);
                notificationHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// lParam points to a DEV_BROADCAST_HDR (dbch_size, dbch_devicetype, dbch_reserved); only
        /// arrivals and removals of the registered device type are reported.
        /// </summary>
        public void ProcessWinMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg != (int)WinMessages.WM_DEVICECHANGE || lParam == IntPtr.Zero)
                return;
            // Offset 4 skips dbch_size and reads dbch_devicetype.
            if (Marshal.ReadInt32(lParam, 4) != (int)registeredType)
                return;
            // wParam carries the event code; other device events are ignored.
            switch (wParam.ToInt32())
            {
                case DBT_DEVICEARRIVAL:
                    StateChanged?.Invoke(true);
                    break;
                case DBT_DEVICEREMOVECOMPLETE:
                    StateChanged?.Invoke(false);
                    break;
            }
        }
    }
}
