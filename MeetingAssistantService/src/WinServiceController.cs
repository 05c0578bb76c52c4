/*
 * Runs the Windows service's core logic through one lazily created instance. On initialization it
 * starts a background watchdog that waits for a completed user logon, checks the signature of the
 * daemon executable stored beside the service binary, and launches it in the user's session.
 * Initialization also subscribes to the message controller's two events; V2 messages with command
 * "LaunchAppInUser" carry an executable path plus arguments, which are split, signature-checked
 * the same way and launched as a user process. Power events re-run the watchdog when the monitor
 * turns on, while session changes are only logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Evritra.CertificateValidation;
using Evritra.Voice.Common;
using Evritra.Voice.Common.ProcessLauncher;

namespace MeetingAssistantService
{
    /// <summary>
    /// The control code of windows messages
    /// </summary>
    public enum ServiceCtrlCode
    {
        /// <summary>
        /// The first six members take implicit values 0 through 5, and the last three set theirs
        /// explicitly, so the numbering has gaps.
        /// </summary>
        SERVICE_CONTROL_START,
        SERVICE_CONTROL_STOP,
        SERVICE_CONTROL_PAUSE,
        SERVICE_CONTROL_CONTINUE,
        SERVICE_CONTROL_INTERROGATE,
        SERVICE_CONTROL_SHUTDOWN,
        SERVICE_CONTROL_DEVICEEVENT = 0x0000000B,
        SERVICE_CONTROL_POWEREVENT = 0x0000000D,
        SERVICE_CONTROL_SESSIONCHANGE = 0x0000000E
    }

    class WinServiceController
    {
        static readonly string ClassName = "WinServiceController";
        /// <summary>
        /// Guards only the first creation of the shared instance in Instance.
        /// </summary>
        static readonly object _sLock = new object();
        private static WinServiceController _sInstance;

        /// <summary>
        /// Callback function for recive service message
        /// </summary>
        /// <param name="control">control code of windows service</param>
        /// <param name="eventType">event type of control code</param>
        /// <param name="eventData">the buffer of data contain serveral event data</param>
        /// <param name="context">user context</param>
        /// <returns></returns>
        internal delegate int callbackEx(int control, int eventType, IntPtr eventData, IntPtr context);

        /// <summary>
        /// Private so that the Instance property is the only way to get an object.
        /// </summary>
        private WinServiceController() { }

        public static WinServiceController Instance
        {
            get
            {
                // Double-checked: the outer test skips the lock once the instance exists, and the
                // inner test stops two threads that both saw null from each creating an instance.
                if (null == _sInstance)
                {
                    lock (_sLock)
                    {
                        if (null == _sInstance)
                        {
                            _sInstance = new WinServiceController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// The work runs on a thread-pool task that finishes only after one launch attempt. Callers
        /// do not await it, so each call starts its own independent wait-and-launch attempt.
        /// </summary>
        private async Task StartWatchdog()
        {
            Logger.Instance.Info(ClassName, "StartWatchdog", "Begin.", null);
            await Task.Run(
                () =>
                  {
                      // Wait for user logon when it's not logon complete.
                      while (LogonState.Complete != NativeHelper.GetLogonState())
                      {
                          Logger.Instance.Info(ClassName, "StartWatchdog", "User not logon", null);
                          // Checks the logon state once a minute, so a launch can come up to about
                          // 60 seconds after logon completes; the sleep holds a pool thread while
                          // it waits.
                          Thread.Sleep(60000);
                      }

                      Logger.Instance.Info(ClassName, "StartWatchdog", "Launch  MeetingAssistantDaemon", null);
                      // The daemon must sit in the same directory as the running service
                      // executable, because its path is built from that directory plus a fixed
                      // file name.
                      string filePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\MeetingAssistantDaemon.exe";
                      // An unsigned or untrusted daemon is logged and not launched, and this
                      // attempt does not retry.
                      if (CertificateValidate(filePath))
                      {
                          ProcessLauncher process = new ProcessLauncher();
                          process.LaunchUserProcess(filePath, "", null, true, true);
                      }
                      else
                      {
                          Logger.Instance.Error(ClassName, "StartWatchdog", "Watch dog file is not signed.", null);
                      }
                  }
                );
            Logger.Instance.Info(ClassName, "StartWatchdog", "End.", null);
        }

        /// <summary>
        /// Initial dependent objects
        /// </summary>
        /// <param name="args"></param>
        public async Task<bool> Initial(string[] args = null)
        {
            Logger.Instance.Info(ClassName, "Initial", "Begin.", null);
            // The watchdog task is discarded rather than awaited, so Initial returns at once
            // instead of waiting for logon, and exceptions from that task are not observed here.
            _ = StartWatchdog();
            // The handlers are attached before the controller is initialized, so messages raised
            // after initialization already have a subscriber.
            ServerMessageController.Instance.MessageEvent += OnClientMessage;
            ServerMessageController.Instance.MessageEventV2 += OnClientMessageV2;
            ServerMessageController.Instance.Initial();
            Logger.Instance.Info(ClassName, "Initial", "Send start event to the client when client is running.", null);
            ServerMessageController.Instance.SendServiceStartEventToPresenter(false);
            Logger.Instance.Info(ClassName, "Initial", "End.", null);
            // Always returns true; a failure in the calls above surfaces as an exception, not as
            // false.
            return true;
        }

        /// <summary>
        /// Uninitial dependent objects
        /// </summary>
        public void Uninitial()
        {
            Logger.Instance.Info(ClassName, "Uninitial", "Begin.", null);
            // The controller is shut down first, and only then are the handlers detached,
            // reversing the order used in Initial.
            ServerMessageController.Instance.Uninitial();
            ServerMessageController.Instance.MessageEvent -= OnClientMessage;
            ServerMessageController.Instance.MessageEventV2 -= OnClientMessageV2;
            Logger.Instance.Info(ClassName, "Uninitial", "End.", null);
        }

        /// <summary>
        /// Process events of session change.
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="eventData"></param>
        public void OnSessionChange(int eventType, IntPtr eventData)
        {
            Logger.Instance.Info(ClassName, "OnSessionChange", string.Format("eventType={0}", eventType), null);
            // Every listed session event only breaks, so the log line above is the only effect,
            // and unlisted types are ignored as well.
            switch (eventType)
            {
                case (int)NativeHelper.SessionChangeType.SESSION_LOGOFF:
                    break;
                case (int)NativeHelper.SessionChangeType.SESSION_LOGON:
                    break;
                case (int)NativeHelper.SessionChangeType.SESSION_TERMINAL:
                    break;
                case (int)NativeHelper.SessionChangeType.SESSION_LOCK:
                    break;
            }
        }

        /// <summary>
        ///  Deal with message from client
        /// </summary>
        /// <param name="clienttype"></param>
        /// <param name="message"></param>
        /// <param name="serialnum"></param>
        private void OnClientMessage(ClientType clienttype, string message, UInt16 serialnum)
        {
            // Plain-text messages are only logged; all command handling goes through the V2 path.
            Logger.Instance.Info(ClassName, "OnClientMessage", " Serialnum: {0}, Message: {1}", serialnum, message);
        }

        private void OnClientMessageV2(ClientType clienttype, ClientMessage message, UInt16 serialnum)
        {
            Logger.Instance.Info(ClassName, "OnClientMessageV2", "Serialnum: {0}, Message: {1}", serialnum, message);
            OnClientMessage_AssistantV2(message, serialnum);
            Logger.Instance.Info(ClassName, "OnClientMessageV2", "End.", null);
        }

        /// <summary>
        /// Process message from client app
        /// </summary>
        /// <param name="message"></param>
        /// <param name="serialnum"></param>
        private void OnClientMessage_AssistantV2(ClientMessage message, UInt16 serialnum)
        {
            Logger.Instance.Debug(ClassName, "OnClientMessage_AssistantV2", "Begin with message is {0}", message.Msg);
            // Catches everything so that a failing command is logged and does not propagate back
            // into the message controller that raised the event.
            try
            {
                OnAssistantV2_Others(message, serialnum);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "OnClientMessage_AssistantV2", "Exception: " + e.Message, null);
            }

            Logger.Instance.Debug(ClassName, "OnClientMessage_AssistantV2", "End", null);
        }

        /// <summary>
        /// Deal with message when type = CLIENT_ASSISTANT
        /// </summary>
        /// <param name="message"></param>
        /// <param name="serialnum"></param>
        private void OnAssistantV2_Others(ClientMessage message, UInt16 serialnum)
        {
            Logger.Instance.Info(ClassName, "OnAssistantV2_Others", " Command=" + message?.Command, null);
            // A null message is rejected here, after the command has been logged through the
            // null-conditional access.
            if (message == null)
            {
                Logger.Instance.Error(ClassName, "OnAssistantV2_Others", "Failed, message is null.", null);
                return;
            }
            string command = message.Command;
            // Matching is exact and case-sensitive. "UpgradeService" and any unknown command do
            // nothing.
            switch (command)
            {
                case "LaunchAppInUser":
                    HandleLaunchAppInUser(message.Msg);
                    break;
                case "UpgradeService":
                    break;
            }
        }
       
        /// <summary>
        /// 判断签名是否正确
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool CertificateValidate(string fileName)
        {
            Logger.Instance.Info(ClassName, "CertificateValidate", "fileName={0}", fileName);
            // Empty or missing paths fail early, without calling the validator.
            if (string.IsNullOrEmpty(fileName))
            {
                Logger.Instance.Info(ClassName, "CertificateValidate", "Result=false, fileName is null", null);
                return false;
            }

            if (!File.Exists(fileName))
            {
                Logger.Instance.Info(ClassName, "CertificateValidate", "Result=false, file does not exist.", null);
                return false;
            }

            try
            {
                TrustStatus trustStatus;
                // Asks the validator for the file's signature trust state.
                trustStatus = FileValidator.GetTrustStatus(fileName);
                //TrustStatus.NoSignature - The file is not signed, but this verification policy does not explicitly forbid unsigned files.
                //TrustStatus.TrustedPublisher - This file has a valid signature.
                //TrustStatus.TestAuthority - This file has a signature, but does not chain to a trusted authority.
                //TrustStatus.UnknownError - An unknown error has occurred.
                Logger.Instance.Info(ClassName, "CertificateValidate", "Result=false. TrustStatus={0}, filaName={1}", trustStatus.ToString(), fileName);

                // Only TrustedPublisher passes; NoSignature, TestAuthority and UnknownError all
                // count as failure.
                if (trustStatus != TrustStatus.TrustedPublisher)
                {
                    return false;
                }

                Logger.Instance.Info(ClassName, "CertificateValidate", "Result=true(FileTrusted). filaName={0}", fileName);
                return true;
            }
            catch (Exception ex)
            {
                //文件被篡改、证书被修改都会抛出异常。
                Logger.Instance.Error(ClassName, "CertificateValidate", "Exception={0}", ex.Message);
                // Any exception from validation yields false, so callers see it the same as an
                // untrusted file.
                return false;
            }
        }

        private void HandleLaunchAppInUser(string fileName)
        {
            try
            {
                // Every log line in this method is tagged "HandleUpgradeService", so search the
                // logs under that name.
                Logger.Instance.Info(ClassName, "HandleUpgradeService", "Begin and file is " + fileName, null);
                if (string.IsNullOrEmpty(fileName))
                {
                    Logger.Instance.Error(ClassName, "HandleUpgradeService", "filename is null and return.", null);
                    return;
                }
                // Splits at the first case-sensitive ".exe". For example, "C:\App\tool.exe --x"
                // gives indexEXE 11, filePath "C:\App\tool.exe" (the first 15 chars) and, because
                // the length 19 is greater than 16, parameter "--x" starting one separator
                // character after ".exe".
                int indexEXE = fileName.IndexOf(".exe");
                string filePath = fileName.Substring(0, indexEXE+4);
                // A string that ends at ".exe" or has only one trailing character gets an empty
                // parameter.
                string parameter = fileName.Length > indexEXE + 5 ? fileName.Substring(indexEXE+5) : string.Empty;
                // Only the executable part is signature-checked; the parameter string is passed on
                // unchanged.
                if (!CertificateValidate(filePath))
                {
                    Logger.Instance.Info(ClassName, "HandleUpgradeService", "Signature verification failed, filePath=" + filePath, null);
                    return;
                }

                ProcessLauncher process = new ProcessLauncher();
                process.LaunchUserProcess(filePath, parameter, null, true, true);
            }
            catch (Exception ex)
            {
                // Any failure while parsing, validating or launching is logged, and the method
                // still reaches the final log line.
                Logger.Instance.Error(ClassName, "HandleUpgradeService", "Failed for " + ex.Message, null);
            }

            Logger.Instance.Info(ClassName, "HandleUpgradeService", "End", null);
        }

        /// <summary>
        /// Process events of power state.
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="eventData"></param>
        public void OnPowerEvent(int eventType, IntPtr eventData)
        {
            Logger.Instance.Info(ClassName, "OnPowerEvent", string.Format("Begin and eventType={0}", eventType), null);
            switch (eventType)
            {
                case (int)NativeHelper.PowerBroadcastEvent.PBT_APMPOWERSTATUSCHANGE:
                case (int)NativeHelper.PowerBroadcastEvent.PBT_APMQUERYSUSPEND:
                case (int)NativeHelper.PowerBroadcastEvent.PBT_APMRESUMECRITICAL:
                case (int)NativeHelper.PowerBroadcastEvent.PBT_APMRESUMESUSPEND:
                case (int)NativeHelper.PowerBroadcastEvent.PBT_APMSUSPEND:
                    // These power events, and any type not listed, need no action beyond the log
                    // line above.
                    break;
                case (int)NativeHelper.PowerBroadcastEvent.PBT_POWERSETTINGCHANGE: // Monitor Power State
                    // For a power-setting change, eventData points to a native
                    // POWERBROADCAST_SETTING, which is copied into a managed struct before its
                    // Data field is read.
                    NativeHelper.POWERBROADCAST_SETTING pwrSetting = (NativeHelper.POWERBROADCAST_SETTING)Marshal.PtrToStructure(eventData, typeof(NativeHelper.POWERBROADCAST_SETTING));
                    // Data selects the monitor state named in the log lines. Only value 1 (power
                    // on) triggers work, and values outside 0 to 2 are ignored.
                    if (pwrSetting.Data == 0)
                    {
                        Logger.Instance.Info(ClassName, "OnPowerEvent", "Monitor Power Off", null);
                    }
                    else if (pwrSetting.Data == 1)
                    {
                        // Each power-on starts a new, unawaited watchdog run, which waits for
                        // logon and launches the daemon again if its signature passes.
                        Logger.Instance.Info(ClassName, "OnPowerEvent", "Monitor Power On", null);
                        //Start watchdog when monitor power on.
                        StartWatchdog();
                    }
                    else if (pwrSetting.Data == 2)
                    {
                        Logger.Instance.Info(ClassName, "OnPowerEvent", "Monitor Power Dimm", null);
                    }
                    break;
            }
        }
    }
}
