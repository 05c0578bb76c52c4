using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using Evritra.Voice.Common;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.MeetingAssistant.Device
{
    /// <summary>
    /// The app's hidden message window for the watchdog (MeetingAssistantDaemon). The watchdog finds it by its
    /// title and sends WM_COPYDATA with dwData = its WATCHDOG_MSG number and lpData = ANSI JSON; the app answers
    /// the same way to the watchdog's window.
    /// </summary>
    public class MsgWnd : Window
    {
        private const string ClassName = nameof(MsgWnd);
        private const string WindowTitle = "875b79f4-89e7-448e-85ab-0d02464f15e0";
        private const string DaemonWindowTitle = "MeetingAssistantDaemon";

        private const int WATCHDOG_MSG_SMART_KEY = 1;
        private const int WATCHDOG_MSG_STATUS = 2;
        private const int WATCHDOG_MSG_FW_VERSION = 3;
        private const int WATCHDOG_MSG_REFRESH_FW_VERSION = 9;
        private const int WATCHDOG_MSG_CLEAR_FW_VERSION = 10;

        /// <summary>
        /// The pocket device's model name in the watchdog's FW_VERSION message.
        /// </summary>
        private const string PocketModel = "MCP01";

        public enum SmartKeyAction
        {
            OpenApp,
            StartRecord,
            StartTranscibe,
            StartTranslate
        }

        /// <summary>
        /// Codes for the devices' STATUS message; the watchdog writes each to its LED-capable devices.
        /// </summary>
        public enum CmdToDevice
        {
            FWUpdate
        }

        private static readonly Lazy<MsgWnd> _instance = new Lazy<MsgWnd>(() => new MsgWnd());

        public static MsgWnd Instance => _instance.Value;

        /// <summary>
        /// A smart-key press: the action the watchdog's smart_key value names, and whether it was a long press.
        /// </summary>
        public event Action<SmartKeyAction, bool> ESmartKeyEvent;

        /// <summary>
        /// The pocket device's firmware version from the last FW_VERSION message; "" until one arrives.
        /// </summary>
        public string Pocket_Version { get; set; } = "";

        private MsgWnd()
        {
            Title = WindowTitle;
            Width = 0;
            Height = 0;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            Visibility = Visibility.Hidden;
            SourceInitialized += (s, e) => HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WindowProc);
        }

        /// <summary>
        /// Asks the watchdog for the devices' firmware versions; the answer arrives as FW_VERSION.
        /// </summary>
        public void GetDevFwVersion()
        {
            SendToDaemon(WATCHDOG_MSG_FW_VERSION, "");
        }

        /// <summary>
        /// Sends a STATUS code to the watchdog, which hands it on to the devices.
        /// </summary>
        public void SendStatusData(CmdToDevice cmd)
        {
            SendToDaemon(WATCHDOG_MSG_STATUS, ((int)cmd).ToString());
        }

        /// <summary>
        /// After a firmware flash: gives the watchdog the devices' version and has it listen to them again.
        /// </summary>
        public void RefreshFwVersion(string version)
        {
            SendToDaemon(WATCHDOG_MSG_REFRESH_FW_VERSION, version);
        }

        private void SendToDaemon(int msg, string data)
        {
            try
            {
                IntPtr hWnd = NativeHelper.FindWindow(null, DaemonWindowTitle);
                var cds = new NativeHelper.COPYDATASTRUCT
                {
                    dwData = (IntPtr)msg,
                    lpData = data,
                    cbData = Encoding.Default.GetBytes(data).Length + 1
                };
                NativeHelper.SendCopyData(hWnd, NativeHelper.WM_COPYDATA, IntPtr.Zero, ref cds);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "SendToDaemon", "Failed for {0}", ex.Message);
            }
        }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeHelper.WM_COPYDATA)
            {
                try
                {
                    var cds = (NativeHelper.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeHelper.COPYDATASTRUCT));
                    OnDaemonMessage((int)cds.dwData, cds.lpData);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "WindowProc", "Failed for {0}", ex.Message);
                }
                handled = true;
            }
            return IntPtr.Zero;
        }

        private void OnDaemonMessage(int msg, string data)
        {
            Logger.Instance.Info(ClassName, "OnDaemonMessage", "msg={0}, data={1}", msg, data);
            switch (msg)
            {
                case WATCHDOG_MSG_SMART_KEY:
                    {
                        JObject json = JObject.Parse(data);
                        SmartKeyAction action;
                        // The watchdog's smart_key is its SmartKeyOption: 0 recording, 1 transcription,
                        // 2 translation, 3 the meeting assistant itself.
                        switch ((int?)json["smart_key"] ?? 3)
                        {
                            case 0:
                                action = SmartKeyAction.StartRecord;
                                break;
                            case 1:
                                action = SmartKeyAction.StartTranscibe;
                                break;
                            case 2:
                                action = SmartKeyAction.StartTranslate;
                                break;
                            default:
                                action = SmartKeyAction.OpenApp;
                                break;
                        }
                        ESmartKeyEvent?.Invoke(action, (string)json["press_type"] == "long");
                    }
                    break;
                case WATCHDOG_MSG_FW_VERSION:
                    {
                        string version = (string)JObject.Parse(data)[PocketModel];
                        if (!string.IsNullOrEmpty(version))
                        {
                            Pocket_Version = version;
                        }
                    }
                    break;
                case WATCHDOG_MSG_CLEAR_FW_VERSION:
                    Pocket_Version = "";
                    break;
                default:
                    // DEVICE_DETECTED (12) and DEVICE_DETACHED (13) have no receiver in the app.
                    break;
            }
        }
    }
}
