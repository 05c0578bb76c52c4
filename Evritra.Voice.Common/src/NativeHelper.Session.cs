using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Whether a user is logged on at the console: no one, logged on, or logged on with the lock
    /// screen up.
    /// </summary>
    public enum LogonState
    {
        None,
        Complete,
        SessionlockScreen,
    }

    /// <summary>
    /// Session and power notifications the service gets from the service control manager.
    /// </summary>
    public static partial class NativeHelper
    {
        /// <summary>
        /// WTS_* codes of SERVICE_CONTROL_SESSIONCHANGE.
        /// </summary>
        public enum SessionChangeType
        {
            SESSION_CONSOLE_CONNECT = 0x1,
            SESSION_CONSOLE_DISCONNECT = 0x2,
            SESSION_REMOTE_CONNECT = 0x3,
            SESSION_REMOTE_DISCONNECT = 0x4,
            SESSION_LOGON = 0x5,
            SESSION_LOGOFF = 0x6,
            SESSION_LOCK = 0x7,
            SESSION_UNLOCK = 0x8,
            SESSION_REMOTE_CONTROL = 0x9,
            SESSION_CREATE = 0xA,
            SESSION_TERMINAL = 0xB,
        }

        /// <summary>
        /// PBT_* codes of SERVICE_CONTROL_POWEREVENT.
        /// </summary>
        public enum PowerBroadcastEvent
        {
            PBT_APMQUERYSUSPEND = 0x0,
            PBT_APMSUSPEND = 0x4,
            PBT_APMRESUMECRITICAL = 0x6,
            PBT_APMRESUMESUSPEND = 0x7,
            PBT_APMPOWERSTATUSCHANGE = 0xA,
            PBT_APMRESUMEAUTOMATIC = 0x12,
            PBT_POWERSETTINGCHANGE = 0x8013,
        }

        private const int WTSUserName = 5;

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, uint sessionId, int infoClass, out IntPtr buffer, out uint bytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        /// <summary>
        /// A user is logged on when the console session has a user name; the lock screen is up
        /// while LogonUI runs in that session.
        /// </summary>
        public static LogonState GetLogonState()
        {
            try
            {
                uint sessionId = WTSGetActiveConsoleSessionId();
                if (sessionId == 0xFFFFFFFF || !WTSQuerySessionInformation(IntPtr.Zero, sessionId, WTSUserName, out IntPtr buffer, out _))
                {
                    return LogonState.None;
                }
                string userName = Marshal.PtrToStringUni(buffer);
                WTSFreeMemory(buffer);
                if (string.IsNullOrEmpty(userName))
                {
                    return LogonState.None;
                }
                return Process.GetProcessesByName("LogonUI").Any(p => p.SessionId == sessionId)
                    ? LogonState.SessionlockScreen
                    : LogonState.Complete;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("NativeHelper", "GetLogonState", ex.Message);
                return LogonState.None;
            }
        }
    }
}
