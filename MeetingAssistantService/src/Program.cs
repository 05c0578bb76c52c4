/*
 * Main stores the arguments, sets up logging and hands a service table to the dispatcher. The
 * dispatcher calls ServiceMain, which registers ControlHandler and keeps the status handle that
 * SetStatus needs. ServiceMain then reports the service running and starts the controller's setup
 * on a worker thread. From then on, ControlHandler forwards the manager's stop, shutdown, session
 * and power controls to WinServiceController.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Evritra.Voice.Common;

namespace MeetingAssistantService
{
    /// <summary>
    /// Service host: hands the service to the service control manager, reports it running, and
    /// routes the manager's controls through the callbackEx handler to WinServiceController.
    /// </summary>
    static class Program
    {
        private const string ClassName = nameof(Program);
        private const string ServiceName = "MeetingAssistantService";

        /// <summary>
        /// These are the Win32 service-type, state, accepted-control and notification-flag values,
        /// passed through unchanged.
        /// </summary>
        private const int SERVICE_WIN32_OWN_PROCESS = 0x10;
        private const int SERVICE_STOPPED = 1;
        private const int SERVICE_RUNNING = 4;
        private const int SERVICE_ACCEPT_STOP = 0x01;
        private const int SERVICE_ACCEPT_SHUTDOWN = 0x04;
        private const int SERVICE_ACCEPT_POWEREVENT = 0x40;
        private const int SERVICE_ACCEPT_SESSIONCHANGE = 0x80;
        private const int DEVICE_NOTIFY_SERVICE_HANDLE = 1;

        private delegate void ServiceMainProc(int argc, IntPtr argv);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVICE_TABLE_ENTRY
        {
            public string lpServiceName;
            public ServiceMainProc lpServiceProc;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SERVICE_STATUS
        {
            public int dwServiceType;
            public int dwCurrentState;
            public int dwControlsAccepted;
            public int dwWin32ExitCode;
            public int dwServiceSpecificExitCode;
            public int dwCheckPoint;
            public int dwWaitHint;
        }

        // Kept in fields so the collector does not free them while Windows still calls them.
        private static readonly ServiceMainProc _serviceMain = ServiceMain;
        private static readonly WinServiceController.callbackEx _handler = ControlHandler;
        private static IntPtr _statusHandle;
        private static string[] _args;

        static void Main(string[] args)
        {
            _args = args;
            Logger.Instance.LoadConfig2(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "log", "MtaService.DotNet.log"), ServiceName, "OFF");
            // The all-null second entry ends the table, as StartServiceCtrlDispatcher requires.
            // The call blocks until the service has stopped, and it fails when the process was not
            // started by the service control manager.
            SERVICE_TABLE_ENTRY[] table = { new SERVICE_TABLE_ENTRY { lpServiceName = ServiceName, lpServiceProc = _serviceMain }, new SERVICE_TABLE_ENTRY() };
            if (!StartServiceCtrlDispatcher(table))
            {
                // SetLastError on the import lets GetLastWin32Error return the dispatcher's
                // failure code here.
                Logger.Instance.Error(ClassName, "Main", "StartServiceCtrlDispatcher failed, error={0}", Marshal.GetLastWin32Error());
            }
        }

        private static void ServiceMain(int argc, IntPtr argv)
        {
            // The handle must be set before SetStatus runs, because SetStatus passes it to
            // SetServiceStatus. The handler is taken from the _handler field so the delegate
            // Windows calls stays referenced.
            _statusHandle = RegisterServiceCtrlHandlerEx(ServiceName, _handler, IntPtr.Zero);
            // Running is reported directly after registration, with no start-pending state in
            // between.
            SetStatus(SERVICE_RUNNING);
            // OnPowerEvent reads the monitor state, which comes only for a registered power setting.
            NativeHelper.RegisterPowerSettingNotification(_statusHandle, ref NativeHelper.GUID_MONITOR_POWER_ON, DEVICE_NOTIFY_SERVICE_HANDLE);
            // Initial waits for a user to log on, so it runs off the start.
            Task.Run(() => WinServiceController.Instance.Initial(_args));
        }

        /// <summary>
        /// The return value 0 means no error for every control, including those that fall through
        /// the switch.
        /// </summary>
        private static int ControlHandler(int control, int eventType, IntPtr eventData, IntPtr context)
        {
            switch ((ServiceCtrlCode)control)
            {
                case ServiceCtrlCode.SERVICE_CONTROL_STOP:
                case ServiceCtrlCode.SERVICE_CONTROL_SHUTDOWN:
                    // Uninitial runs before the stopped state is reported, so the manager sees the
                    // service stopped only after cleanup.
                    WinServiceController.Instance.Uninitial();
                    SetStatus(SERVICE_STOPPED);
                    break;
                case ServiceCtrlCode.SERVICE_CONTROL_SESSIONCHANGE:
                    // The event type and data are passed as received; WinServiceController decodes
                    // them.
                    WinServiceController.Instance.OnSessionChange(eventType, eventData);
                    break;
                case ServiceCtrlCode.SERVICE_CONTROL_POWEREVENT:
                    WinServiceController.Instance.OnPowerEvent(eventType, eventData);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Only the running state accepts controls: stop, shutdown, power events and session
        /// changes (0x01|0x04|0x40|0x80 = 0xC5). Any other state sends a mask of 0, and the exit
        /// codes, checkpoint and wait hint are always left at 0.
        /// </summary>
        private static void SetStatus(int state)
        {
            SERVICE_STATUS status = new SERVICE_STATUS
            {
                dwServiceType = SERVICE_WIN32_OWN_PROCESS,
                dwCurrentState = state,
                dwControlsAccepted = state == SERVICE_RUNNING ? SERVICE_ACCEPT_STOP | SERVICE_ACCEPT_SHUTDOWN | SERVICE_ACCEPT_POWEREVENT | SERVICE_ACCEPT_SESSIONCHANGE : 0
            };
            SetServiceStatus(_statusHandle, ref status);
        }

        /// <summary>
        /// CharSet.Unicode matches the Unicode strings in SERVICE_TABLE_ENTRY.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool StartServiceCtrlDispatcher(SERVICE_TABLE_ENTRY[] lpServiceTable);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr RegisterServiceCtrlHandlerEx(string lpServiceName, WinServiceController.callbackEx lpHandlerProc, IntPtr lpContext);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr hServiceStatus, ref SERVICE_STATUS lpServiceStatus);
    }
}
