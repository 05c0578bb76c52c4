using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Helpers of the windows: how the program was started, the task-view style, file names and
    /// the connection state.
    /// </summary>
    public static class WindowHelper
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        private static bool _isAppStartBySmartKey;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public static void SetAppStartArgs(bool isStartBySmartKey)
        {
            _isAppStartBySmartKey = isStartBySmartKey;
        }

        public static bool IsAppStartBySmartKey()
        {
            return _isAppStartBySmartKey;
        }

        /// <summary>
        /// Keeps the window out of Alt+Tab and the task view by making it a tool window.
        /// </summary>
        public static void HideInTaskView(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            SetWindowLong(handle, GWL_EXSTYLE, GetWindowLong(handle, GWL_EXSTYLE) | WS_EX_TOOLWINDOW);
        }

        /// <summary>
        /// True when the name holds a character that Windows does not allow in a file name.
        /// </summary>
        public static bool IfExistIllegalChar(string name)
        {
            return !string.IsNullOrEmpty(name) && name.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) >= 0;
        }

        public static bool IsInternetConnected()
        {
            return NativeHelper.InternetGetConnectedState(out _, 0);
        }
    }
}
