/*
 * Runs a hidden WPF window that watches configured USB HID devices and passes their key presses
 * and firmware versions to a companion process through WM_COPYDATA. Startup and each device
 * arrival or removal cause a rescan: StopListening closes every open device and StartListening
 * opens each matching one, starting a polling read task for most of them. Key codes go to
 * HandleHidKey, which focuses or launches the MeetingAssistant process and sends it a message. The
 * companion's own WM_COPYDATA requests arrive in WndProc, which writes light codes to the devices,
 * reports or refreshes versions, and lists detected PIDs. The shared state is dicDevice (open
 * devices keyed by read handle), the static exitReadTask flag read by every read loop, and two
 * dispatcher timers.
 */
namespace SmartMeetingWatchDog
{
    using Evritra.Voice.Common;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using Native;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Passed as the first argument of every Logger call, so log lines from this class carry
        /// one source tag.
        /// </summary>
        public const string ClassName = "MainWindow";
        /// <summary>
        /// Message ids sent as dwData in WM_COPYDATA in both directions. Members are numbered in
        /// order from 0, so WATCHDOG_MSG_FW_VERSION is 3 and WATCHDOG_MSG_DEVICE_DETACHED is 13.
        /// Inserting or reordering members changes the numbers the other process receives.
        /// </summary>
        public enum WATCHDOG_MSG
        {
            WATCHDOG_MSG_START = 0,
            WATCHDOG_MSG_SMART_KEY,     // Send the smart_key value to the app
            WATCHDOG_MSG_STATUS,
            WATCHDOG_MSG_FW_VERSION,
            FIRMWARE_MSG_UPDATE_DOWNLOADING,
            FIRMWARE_MSG_UPDATE_START,
            FIRMWARE_MSG_UPDATE_PROGRESS,
            FIRMWARE_MSG_UPDATE_COMPLETED,
            FIRMWARE_MSG_UPDATE_ERROR,
            WATCHDOG_MSG_REFRESH_FW_VERSION,
            WATCHDOG_MSG_CLEAR_FW_VERSION,
            WATCHDOG_MSG_GET_DEVICE_DETECTED,
            WATCHDOG_MSG_DEVICE_DETECTED,
            WATCHDOG_MSG_DEVICE_DETACHED
        }

        /// <summary>
        /// Called in MainWindow_Loaded with flag 1 to add WM_COPYDATA to the window's message
        /// filter, so a process at a different integrity level can still deliver its requests to
        /// WndProc.
        /// </summary>
        [DllImport("user32")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool ChangeWindowMessageFilter(uint msg, int flags);
        #region Win32 SendMessage
        /// <summary>
        /// Sends synchronously: the calling thread waits until the target window has handled the
        /// COPYDATA block. That matters when SendMsg is called from a read task.
        /// </summary>
        [DllImport("User32.dll")]
        static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref NativeHelpers.COPYDATASTRUCT lParam);
        #endregion

        /// <summary>
        /// Set in MainWindow_Loaded. Its Handle is the window that is hooked and registered for
        /// device notifications.
        /// </summary>
        WindowInteropHelper hWnd = null;
        /// <summary>
        /// Key codes parsed as decimal from app settings. Convert.ToUInt32 turns a missing key
        /// (null) into 0. A key read from a device counts as a smart-key press only when it equals
        /// one of these two values.
        /// </summary>
        uint keyIdShort = Convert.ToUInt32(ConfigurationManager.AppSettings["short_code"]);
        uint keyIdLong = Convert.ToUInt32(ConfigurationManager.AppSettings["long_code"]);
        /// <summary>
        /// Each filter list is split on commas with empty entries dropped and then upper-cased.
        /// StartListening compares device fields to the entries by exact match, so an entry must be
        /// written in the same form as the device info text, including any prefix. A missing
        /// setting throws while the window is being constructed.
        /// </summary>
        List<string> lstPid = ConfigurationManager.AppSettings["PID"].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.ToUpper()).ToList();
        List<string> lstVid = ConfigurationManager.AppSettings["VID"].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.ToUpper()).ToList();
        List<string> lstUsagePage = ConfigurationManager.AppSettings["UsagePage"].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.ToUpper()).ToList();
        /// <summary>
        /// PIDs that are only reported as detected, never opened. The result is appended to
        /// lstDectedDevice.
        /// </summary>
        List<string> lstPid2Detect = ConfigurationManager.AppSettings["PID_JUST_DETECT"].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.ToUpper()).ToList();
        /// <summary>
        /// Filled by StartListening on every scan and never cleared in this class. A device seen
        /// over several scans therefore appears several times in the list sent for
        /// WATCHDOG_MSG_GET_DEVICE_DETECTED.
        /// </summary>
        List<string> lstDectedDevice = new List<string>();
        /// <summary>
        /// Native library context returned by HcDll_New in the constructor. It is passed to every
        /// HcDll call. StartListening does nothing while it is zero.
        /// </summary>
        IntPtr hidHandle = IntPtr.Zero;
        /// <summary>
        /// Devices opened in the current scan, keyed by the handle from HcDll_OpenReadDevice.
        /// StopListening empties it and StartListening refills it. Both run on the dispatcher
        /// thread, while read tasks keep their own reference to their device.
        /// </summary>
        Dictionary<IntPtr, HidDevice> dicDevice = new Dictionary<IntPtr, HidDevice>();

        /// <summary>
        /// A single flag shared by all read loops. Setting it true ends every loop at its next
        /// check, so a stop cannot be aimed at one device.
        /// </summary>
        static bool exitReadTask = false;
        /// <summary>
        /// Suppresses repeated arrival events while a deferred rescan is pending. StartListening
        /// clears it when it finishes.
        /// </summary>
        static bool isListeningStarted = false;

        /// <summary>
        /// Two-second poll for the absence of the MeetingAssistant process. It starts in the
        /// constructor, stops itself once it sends its reset, and is restarted by light code 1 in
        /// WndProc.
        /// </summary>
        DispatcherTimer tm = new DispatcherTimer();
        /// <summary>
        /// One-shot, one-second delay before a firmware version query. The target device travels in
        /// its Tag.
        /// </summary>
        DispatcherTimer tmGetFwVersion = new DispatcherTimer();
        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;

            DeviceDetector.Instance.StateChanged += Instance_StateChanged;
            
            // Creates the native context before any timer or event can call StartListening.
            hidHandle = HidHelper.HcDll_New();
            tm.Interval = TimeSpan.FromSeconds(2);
            tm.Tick += Tm_Tick;
            tm.Start();
            tmGetFwVersion.Interval = TimeSpan.FromSeconds(1);
            tmGetFwVersion.Tick += TmGetFwVersion_Tick;
        }

        /// <summary>
        /// Arrival or removal is handled by stopping at once and rescanning after one second
        /// through a timer that stops on its first tick. The delay gives the device time to settle
        /// before enumeration. On arrival the guard drops further arrivals until StartListening
        /// ends and clears the flag. On removal the flag is cleared instead, so the next arrival is
        /// not blocked and the remaining devices are reopened.
        /// </summary>
        private void Instance_StateChanged(bool arrival)
        {
            if (arrival)
            {
                if (isListeningStarted)
                    return;
                isListeningStarted = true;
                StopListening();
                new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.Normal, (s, e) =>
                {
                    (s as DispatcherTimer).Stop();
                    Logger.Instance.Debug(ClassName, "Instance_StateChanged", "StartListening when device inserted", Array.Empty<object>());
                    StartListening();
                }, Application.Current.Dispatcher).Start();
            }
            else
            {
                StopListening();
                isListeningStarted = false;
                new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.Normal, (s, e) =>
                {
                    (s as DispatcherTimer).Stop();
                    Logger.Instance.Debug(ClassName, "Instance_StateChanged", "Re-StartListening when device removed", Array.Empty<object>());
                    StartListening();
                }, Application.Current.Dispatcher).Start();
            }
        }

        /// <summary>
        /// While the process is running, each tick does nothing. Once it is gone, the timer stops
        /// and byte 50 is written to each LED-capable device (usage page 0xFF61 or 0xFF00). That is
        /// the same byte the status path in WndProc writes for light code 2 (2 + 0x30).
        /// </summary>
        private void Tm_Tick(object sender, EventArgs e)
        {
            string processName = "MeetingAssistant";
            Process[] psArr = Process.GetProcessesByName(processName);
            if (psArr.Length == 0)
            {
                tm.Stop();
                foreach (var dev in dicDevice.Values)
                {
                    if (dev.hidIndex >= 0 && (string.Compare(dev.usagePage,"0xFF61", true) == 0 || string.Compare(dev.usagePage, "0xFF00", true) == 0))
                        HidHelper.HcDll_WriteDevice(hidHandle, dev.hidIndex, 50);
                }
            }
        }

        /// <summary>
        /// Unregisters notifications first, so no arrival event can start a new scan while the open
        /// devices are being closed.
        /// </summary>
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            DeviceDetector.Instance.UnRegister();
            StopListening();
        }

        /// <summary>
        /// Tears down every open device. A failure anywhere stops the loop and leaves dicDevice
        /// uncleared.
        /// </summary>
        void StopListening()
        {
            try
            {
                // Set before the loop so every read task sees it even if its token is never
                // cancelled.
                exitReadTask = true;
                foreach (var dev in dicDevice.Values)
                {
                    // Devices on usage page 0xFF61 never get a read task in StartListening, so
                    // only the others have a loop to cancel.
                    if (string.Compare(dev.usagePage, "0xFF61", true) != 0)
                        dev.cancelToken.Cancel();
                    if (dev.readTask != null)
                        dev.readTask.Wait(1000);
                    if (dev.hDevice != IntPtr.Zero && (dev.readTask == null || dev.readTask.IsCompleted))
                        HidHelper.HcDll_CloseReadDevice(hidHandle, dev.hDevice);
                    // Zeroing the field does not stop a running loop, which polls a captured copy
                    // of the handle. Only the flag and the token end it.
                    dev.hDevice = IntPtr.Zero;
                    if (string.Compare(dev.usagePage, "0xFF61", true) != 0)
                    {
                        Logger.Instance.Debug(ClassName, "StopListening", "Clear version: " + dev.devType + "  " + dev.fwVersion + " to 0", Array.Empty<object>());
                        Dictionary<string, object> dicCmd = new Dictionary<string, object>();
                        // Each read-capable device produces a clear and a detach message with an
                        // empty payload. Two such devices therefore send four messages.
                        SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_CLEAR_FW_VERSION, dicCmd);
                        SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_DEVICE_DETACHED, dicCmd);
                    }
                }
                dicDevice.Clear();
            }
            catch (Exception ex)
            {
                Logger.Instance.Fatal(ClassName, "StopListening", "StopListening: " + ex.Message, Array.Empty<object>());
            }
        }
        /// <summary>
        /// Returns the InstallPath value under a per-model key in HKLM, or null when the value is
        /// absent or not a string.
        /// </summary>
        string GetInstallPath(string model)
        {
            string path = RegistryMgr.ReadValue(Microsoft.Win32.Registry.LocalMachine, @"Software\Evritra\FwTool\" + model, "InstallPath") as string;

            return path;
        }

        /// <summary>
        /// Queues the setup on the dispatcher, so it runs after the current handler returns. The
        /// handler is removed before it is added, which keeps exactly one subscription. Stop then
        /// Start restarts the one-second countdown. The timer holds a single device in Tag, so when
        /// this is called for several devices before it fires, only the last one is queried.
        /// </summary>
        void GetVersionByCustomizedWay(HidDevice device)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                tmGetFwVersion.Stop();
                tmGetFwVersion.Tick -= TmGetFwVersion_Tick;
                tmGetFwVersion.Tag = device;
                tmGetFwVersion.Interval = TimeSpan.FromSeconds(1);
                tmGetFwVersion.Tick += TmGetFwVersion_Tick;

                tmGetFwVersion.Stop();
                tmGetFwVersion.Start();
                Logger.Instance.Debug(ClassName, "GetVersionByCustomizedWay", "tmGetFwVersion.Start", System.Array.Empty<object>());
            }));
        }

        /// <summary>
        /// Stops first so each scheduled query runs once. Only a failure of the MCL01 path restarts
        /// the timer, which makes it retry every second. For MCP01 the query is a 0x35 byte written
        /// to the device. The answer arrives later in that device's read loop as a key that is
        /// neither smart-key code.
        /// </summary>
        void TmGetFwVersion_Tick(object sender, EventArgs e)
        {
            tmGetFwVersion.Stop();
            try
            {
                Logger.Instance.Debug(ClassName, "TmGetFwVersion_Tick", "TmGetFwVersion_Tick Enter:", System.Array.Empty<object>());
                HidDevice device = tmGetFwVersion.Tag as HidDevice;
                if (device == null)
                    return;
                Logger.Instance.Debug(ClassName, "TmGetFwVersion_Tick", "Preparing to get version", System.Array.Empty<object>());
                if (device == null || device.hDevice == IntPtr.Zero || device.hidIndex < 0)
                    return;
                if (!device.devType.Equals(App.ModelMCP01) && !device.devType.Equals(App.ModelMCL01) && !device.devType.Equals(App.ModelMCPPlus))
                    return;
                Logger.Instance.Debug(ClassName, "TmGetFwVersion_Tick", "read version from device", System.Array.Empty<object>());
                if(device.devType.Equals(App.ModelMCP01))
                {
                    
                    HidHelper.HcDll_WriteDevice(hidHandle, device.hidIndex, 0x35);
                    return;
                }
                if (device.devType.Equals(App.ModelMCL01))
                {
                    try
                    {
                        Logger.Instance.Debug(ClassName, "TmGetFwVersion_Tick", "Check " + device.devType + " tool", System.Array.Empty<object>());
                        // A null path fails Directory.Exists, so a model whose tool is not
                        // installed is skipped without retry.
                        string path = GetInstallPath(device.devType);
                        if (!System.IO.Directory.Exists(path))
                            return;
                        tmGetFwVersion.Stop();
                        // Skips the query when another instance of the update tool is already
                        // running, so two runs never overlap.
                        string processName = "FWUpdateConsoleAPP";
                        Process[] psArr = Process.GetProcessesByName(processName);
                        if (psArr.Length != 0)
                        {
                            Logger.Instance.Debug(ClassName, "TmGetFwVersion_Tick", "FWUpdateConsoleAPP is already running, skip the ckeck", Array.Empty<object>());
                            return;
                        }


                        using (Process p = new Process())
                        {
                            p.StartInfo.WorkingDirectory = path;
                            p.StartInfo.UseShellExecute = false;
                            p.StartInfo.RedirectStandardOutput = true;
                            p.StartInfo.RedirectStandardError = true;
                            p.StartInfo.CreateNoWindow = true;
                            // Runs the console tool from its install directory with the
                            // check_fwversion -m arguments and no window. Standard output is
                            // captured for parsing below.
                            p.StartInfo.Arguments = "check_fwversion -m";
                            p.StartInfo.FileName = System.IO.Path.Combine(path, "FWUpdateConsoleAPP.exe");
                            p.StartInfo.Verb = "runas";
                            p.Start();
                            p.BeginErrorReadLine();
                            // Both outputs are drained before WaitForExit, so the tool does not
                            // block on a full pipe. This runs on the UI thread.
                            // 获取cmd窗口的输出信息
                            string output = p.StandardOutput.ReadToEnd();
                            p.WaitForExit();

                            string path_file = System.IO.Path.Combine(path, "check_fwversion_m.txt");
                            Logger.Instance.Debug(ClassName, "TmGetFwVersion_Tick", "Write version info to " + path_file, System.Array.Empty<object>());
                            // The raw tool output is also kept as a text file in the install
                            // directory, overwritten on each query.
                            System.IO.File.WriteAllText(path_file, output);

                            Logger.Instance.Debug(ClassName, "TmGetFwVersion_Tick", "Parsing version info from " + path_file, System.Array.Empty<object>());
                            // Takes the text after the last colon as a decimal number. For
                            // example, output ending in "...: 112" with a newline trims to 112.
                            // With no colon, LastIndexOf gives -1, the whole output is parsed,
                            // Convert throws, and the catch below schedules a retry.
                            int ver = Convert.ToInt32(output.Substring(output.LastIndexOf(":") + 1).Trim());
                            Logger.Instance.Debug(ClassName, "TmGetFwVersion_Tick", $"Get MCL01 Ver: {ver}", System.Array.Empty<object>());
                            tmGetFwVersion?.Stop();
                            device.fwVersion = ver.ToString();

                            Dictionary<string, object> dicCmd = new Dictionary<string, object>();
                            // Keyed by the model name, so the receiver learns which device type
                            // the version belongs to.
                            dicCmd[App.ModelMCL01] = device.fwVersion;

                            SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_FW_VERSION, dicCmd);
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Fatal(ClassName, "TmGetFwVersion_Tick", "GetVersionFailed: " + ex.Message, System.Array.Empty<object>());
                        tmGetFwVersion.Start();
                    }
                }
                else if (device.devType.Equals(App.ModelMCPPlus))
                {
                    
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Fatal(ClassName, "TmGetFwVersion_Tick", "TmGetFwVersion_Tick: " + ex.Message, System.Array.Empty<object>());
            }
        }

        /// <summary>
        /// Rescans and reopens all devices. It must run on the dispatcher thread, because it
        /// touches dicDevice and queues timer work.
        /// </summary>
        void StartListening()
        {
            if (hidHandle != IntPtr.Zero)
            {
                Logger.Instance.Debug(ClassName, "StartListening", "StartListening...", System.Array.Empty<object>());
                // Devices still open are stopped and closed before enumeration so that a rescan
                // never keeps stale handles.
                StopListening();
                // Reset only after StopListening has set it true and waited, so the new loops do
                // not exit at once.
                exitReadTask = false;

                // Re-initializes the native enumeration and takes the device count from it.
                // Indexes 0 through count - 1 identify devices for the calls below.
                HidHelper.HcDll_Init(hidHandle);
                int iCount = HidHelper.HcDll_GetDeviceCount(hidHandle);

                if (iCount > 0)
                {
                    for (int i = 0; i < iCount; i++)
                    {
                        try
                        {                            
                            // Device info comes back as an ANSI JSON string. It is parsed into a
                            // string dictionary whose PID, VID and UsagePage values are compared
                            // in upper case. An index whose info cannot be read or parsed is
                            // logged and skipped by the catch.
                            var pDeviceInfo = HidHelper.HcDll_GetDeviceInfo(hidHandle, i);
                            if (pDeviceInfo != IntPtr.Zero)
                            {
                                var deviceInfo = Marshal.PtrToStringAnsi(pDeviceInfo);
                                if (!string.IsNullOrWhiteSpace(deviceInfo))
                                {
                                    var dic = JsonHelper.Json2StringDictionary(deviceInfo);
                                    var pid = dic["PID"].ToUpper();
                                    var vid = dic["VID"].ToUpper();
                                    var usagePage = dic["UsagePage"].ToUpper();

                                    // Detection-only devices are reported to the companion at once
                                    // and recorded. A PID can be in both lists, and then it is
                                    // also opened below.
                                    if (dic.ContainsKey("VID") && lstPid2Detect.Contains(pid))
                                    {
                                        lstDectedDevice.Add(pid);
                                        Dictionary<string, object> dicCmd = new Dictionary<string, object>();
                                        dicCmd["pid"] = pid;
                                        dicCmd["vid"] = vid;
                                        SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_DEVICE_DETECTED, dicCmd);
                                        Logger.Instance.Debug(ClassName, "StartListening", ", case: WATCHDOG_MSG_DEVICE_DETECTED occurs", Array.Empty<object>());
                                    }
                                    // A device is opened only when its PID, VID and usage page are
                                    // all listed in configuration and it then matches one of the
                                    // four hard-coded PIDs below.
                                    if (dic.ContainsKey("PID") && lstPid.Contains(pid) && dic.ContainsKey("VID") && lstVid.Contains(vid) && dic.ContainsKey("UsagePage")
                                        && lstUsagePage.Contains(usagePage))
                                    {
                                        if (vid.Contains("17EF") && (pid.Contains("A03B") || pid.Contains("A03C") || pid.Contains("A047") || pid.Contains("A073")))
                                        {
                                            var model = "";
                                            var serialNum = "";
                                            // Each matching PID selects a model name. Only A03B
                                            // also reads a serial number, and serialNum stays
                                            // empty when HcDll_GetDevInfo does not return 1.
                                            if (pid.Contains("A03B"))
                                            {
                                                model = App.ModelMCP01;
                                                var info = new HidHelper.DevInfo.DEVINFO()
                                                {
                                                    idProduct = Convert.ToInt32(pid,16),
                                                    idVendor = Convert.ToInt32(vid,16)
                                                };


                                                int bGetInfo = HidHelper.HcDll_GetDevInfo(hidHandle, ref info);
                                                if (bGetInfo == 1)
                                                {
                                                    serialNum = info.serialNum;
                                                }
                                            }

                                            if (pid.Contains("A03C"))
                                                model = App.ModelMCL01;
                                            if (pid.Contains("A047"))
                                                model = App.ModelENC;
                                            if (pid.Contains("A073"))
                                            {
                                                model = App.ModelMCPPlus;
                                                Trace.WriteLine("PID:" + pid + "_VID:" + vid + "_UsagePage:" + usagePage);
                                            }
                                            var p = dic["UsagePage"];
                                            var id = i;
                                            // Open failures leave the device out of dicDevice, so
                                            // later light codes and version requests ignore it.
                                            var hDevice = HidHelper.HcDll_OpenReadDevice(hidHandle, i, 1);
                                            if (hDevice != IntPtr.Zero)
                                            {
                                                Logger.Instance.Debug(ClassName, "StartListening", "Device Opened", Array.Empty<object>());
                                                dicDevice[hDevice] = new HidDevice()
                                                {
                                                    hDevice = hDevice,
                                                    hidIndex = id,
                                                    devType = model,
                                                    pid = pid,
                                                    vid = vid,
                                                    usagePage = p,
                                                    serialNum = serialNum
                                                };
                                                // Devices on usage page 0xFF61 stay in dicDevice, so
                                                // WndProc and Tm_Tick can write light codes to them.
                                                // They get no version query and no read task.
                                                if (string.Compare(p, "0xFF61", true) == 0)
                                                {
                                                    continue;
                                                }
                                                // The loop below captures this object, model and the
                                                // local hDevice. It does not look the device up in
                                                // dicDevice again.
                                                var hidDev = dicDevice[hDevice];
                                                GetVersionByCustomizedWay(hidDev);
                                                // The token passed to StartNew only prevents a start
                                                // that has already been cancelled. While running,
                                                // the loop checks the token after each successful
                                                // read and checks exitReadTask on every pass.
                                                dicDevice[hDevice].readTask = Task.Factory.StartNew(() =>
                                                {
                                                    Logger.Instance.Debug(ClassName, "StartListening", "Before enter listening loop", System.Array.Empty<object>());

                                                    while (!exitReadTask)
                                                    {
                                                        if (hDevice != IntPtr.Zero)
                                                        {
                                                            try
                                                            {
                                                                // Polls about every 200 ms. A zero pointer means
                                                                // nothing was read, and the loop just sleeps again.
                                                                var data = HidHelper.HcDll_ReadDevice(hidHandle, hDevice);
                                                                if (data != IntPtr.Zero)
                                                                {
                                                                    // The read loop runs on a pool thread while the UI
                                                                    // thread clears and refills dicDevice, so it uses the
                                                                    // device object it was started for. A cancelled token
                                                                    // ends this loop.
                                                                    if (hidDev.cancelToken != null && hidDev.cancelToken.IsCancellationRequested)
                                                                    {
                                                                        break;
                                                                    }

                                                                    var strKey = Marshal.PtrToStringAnsi(data);
                                                                    // Device data is decimal text. Values that match
                                                                    // neither configured key code are treated as a
                                                                    // firmware version only for MCP01, as the reply to
                                                                    // the 0x35 query. For other models they are dropped.
                                                                    var key = Convert.ToUInt32(strKey);
                                                                    System.Diagnostics.Trace.WriteLine("Receive HID key: " + key.ToString("X"));
                                                                    Logger.Instance.Debug(ClassName, "StartListening", $"Receive HID key: {key}", Array.Empty<object>());
                                                                    if (key != keyIdLong && key != keyIdShort)
                                                                    {
                                                                        if (hidDev.devType.Equals(App.ModelMCP01))
                                                                        {
                                                                            Logger.Instance.Debug(ClassName, "StartListening", $"receive version: {key}", System.Array.Empty<object>());
                                                                            tmGetFwVersion?.Stop();
                                                                            hidDev.fwVersion = key.ToString();
                                                                            Dictionary<string, object> dicCmd = new Dictionary<string, object>();
                                                                            dicCmd[model] = hidDev.fwVersion;

                                                                            SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_FW_VERSION, dicCmd);
                                                                        }
                                                                    }
                                                                    else
                                                                        HandleHidKey(key);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Logger.Instance.Fatal(ClassName, "StartListening", ex.Message ?? "", Array.Empty<object>());
                                                            }
                                                        }
                                                        Thread.Sleep(200);
                                                    }
                                                    Logger.Instance.Debug(ClassName, "StartListening", "Exit the hid key listening thread", System.Array.Empty<object>());
                                                },dicDevice[hDevice].cancelToken.Token);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.Fatal(ClassName, "StartListening", ex.Message ?? "", Array.Empty<object>());
                        }
                    }
                }
            }

            Logger.Instance.Debug(ClassName, "StartListening", "Exit StartListening", System.Array.Empty<object>());
            // Cleared even when hidHandle is zero and no scan ran, so later arrival events are not
            // blocked.
            isListeningStarted = false;
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The filter change is made before the hook is added, so requests from the companion
            // can reach WndProc as soon as it is installed.
            ChangeWindowMessageFilter((uint)WinMessages.WM_COPYDATA, 1);
            hWnd = new WindowInteropHelper(this);
            HwndSource hWndSource = HwndSource.FromHwnd(hWnd.Handle);
            hWndSource.AddHook(new HwndSourceHook(WndProc));
            // Registers for device-interface notifications on this window's handle. These arrive
            // at WndProc and are passed to DeviceDetector.
            DeviceDetector.Instance.RegisterNotificationFor(hWnd.Handle, DeviceType.DBT_DEVTYP_DEVICEINTERFACE);
            Logger.Instance.Debug(ClassName, "MainWindow_Loaded", "StartListening when loaded", System.Array.Empty<object>());
            isListeningStarted = true;
            StartListening();  //in case already plugged for a while, it won't trigger inserted message.
        }

        /// <summary>
        /// Only the two configured key codes reach this method. Settings are reloaded on every
        /// press, so a changed SmartKeyOp takes effect without a restart. When the target process
        /// is not running it is launched and no message is sent. When it is running, its window is
        /// shown if hidden, brought to the front, and sent WATCHDOG_MSG_SMART_KEY.
        /// </summary>
        void HandleHidKey(uint key)
        {
            try
            {
                App.LoadAppConfiguration();
                if (App.SmartKeyOp == App.SmartKeyOption.LaunchMeetingAssitant)
                {
                    string processName = "MeetingAssistant";
                    Process[] psArr = Process.GetProcessesByName(processName);
                    if (psArr.Length != 0)
                    {
                        // Every running instance is focused and gets its own message. With two
                        // instances, two SMART_KEY messages are sent.
                        foreach (var item in psArr)
                        {
                            if (!NativeHelpers.IsWindowVisible(item.MainWindowHandle))
                                NativeHelpers.ShowWindowAsync(item.MainWindowHandle, 1);
                            NativeHelpers.SetForegroundWindow(item.MainWindowHandle);
                            {
                                Logger.Instance.Debug(ClassName, "HandleHidKey", "Post smart_key message", System.Array.Empty<object>());
                                Dictionary<string, object> dicCmd = new Dictionary<string, object>();
                                dicCmd["smart_key"] = App.SmartKeyOp;
                                // If both configured codes are equal, the short label wins.
                                if (key == keyIdShort)
                                    dicCmd["press_type"] = "short";
                                else if (key == keyIdLong)
                                    dicCmd["press_type"] = "long";

                                SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_SMART_KEY, dicCmd);
                            }
                        }
                    }
                    else
                    {
                        string exePath = Path.Combine(Utility.EXE_PATH, "MeetingAssistant.exe");
                        Evritra.Voice.Common.ProcessLauncher.ProcessLauncher launcher = new Evritra.Voice.Common.ProcessLauncher.ProcessLauncher();
                        // Launched through ProcessLauncher with the FromSmartKey argument instead
                        // of Process.Start. The chosen option is not passed, since this branch
                        // only launches the process.
                        launcher.LaunchUserProcess(exePath, "FromSmartKey", null, true, false);
                    }
                    return;
                }

                if (App.SmartKeyOp == 0 || App.SmartKeyOp == App.SmartKeyOption.LaunchTranscrible || App.SmartKeyOp == App.SmartKeyOption.LaunchTranslation)
                {
                    string processName = "MeetingAssistant";
                    Process[] psArr = Process.GetProcessesByName(processName);
                    if (psArr.Length == 0)
                    {
                        string exePath = Path.Combine(Utility.EXE_PATH, "MeetingAssistant.exe");
                        // The option is passed as its integer value. For example, an option whose
                        // value is 2 gives "-smart_key 2", so a fresh process learns the choice
                        // from its command line.
                        string argument = string.Format("-smart_key {0}", (int)App.SmartKeyOp);
                        Logger.Instance.Debug(ClassName, "HandleHidKey", "Launch App with arguments: " + argument, System.Array.Empty<object>());
                        Process app = Process.Start(exePath, argument);
                        return;
                    }

                    // Only the first instance found is focused and messaged in this branch.
                    if (!NativeHelpers.IsWindowVisible(psArr[0].MainWindowHandle))
                        NativeHelpers.ShowWindowAsync(psArr[0].MainWindowHandle, 1);
                    NativeHelpers.SetForegroundWindow(psArr[0].MainWindowHandle);

                    Logger.Instance.Debug(ClassName, "HandleHidKey", "Post smart_key message", Array.Empty<object>());

                    Dictionary<string, object> dicCmd = new Dictionary<string, object>();
                    dicCmd["smart_key"] = App.SmartKeyOp;
                    if (key == keyIdShort)
                        dicCmd["press_type"] = "short";
                    else if (key == keyIdLong)
                        dicCmd["press_type"] = "long";

                    SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_SMART_KEY, dicCmd);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Fatal(ClassName, "HandleHidKey", ex.Message ?? "", Array.Empty<object>());
            }
        }

        /// <summary>
        /// Finds the receiving window by a fixed title. Every outgoing message goes to the first
        /// top-level window with that title.
        /// </summary>
        static IntPtr GetSmartMeetingMsgWnd()
        {
            return NativeHelpers.FindWindow(null, "875b79f4-89e7-448e-85ab-0d02464f15e0");
        }

        /// <summary>
        /// Serializes the payload to JSON and sends it as a COPYDATA block whose dwData is the
        /// WATCHDOG_MSG id. A failed serialization or send is logged and does not reach the caller.
        /// </summary>
        void SendMsg(int msg, Dictionary<string, object> dicCmd)
        {
            try
            {
                string data = JsonHelper.ToJson(dicCmd);

                NativeHelpers.COPYDATASTRUCT cpd;
                cpd = new NativeHelpers.COPYDATASTRUCT();
                cpd.dwData = (System.IntPtr)msg;
                cpd.lpData = data;
                // Counts the bytes in the system default ANSI code page plus one for the
                // terminating null that the string marshalling adds. For example, "{}" gives 2 + 1
                // = 3.
                cpd.cbData = System.Text.Encoding.Default.GetBytes(data).Length + 1;
                SendMessage(GetSmartMeetingMsgWnd(), (int)WinMessages.WM_COPYDATA, 0, ref cpd);
            }
            catch (Exception ex)
            {
                Logger.Instance.Fatal(ClassName, "SendMsg", ex.Message ?? "", Array.Empty<object>());
            }
        }

        /// <summary>
        /// Handles only COPYDATA requests from the companion and device notifications. Both are
        /// marked handled and return zero. Any other message passes through untouched.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr ret = IntPtr.Zero;
            switch (msg)
            {
                case (int)WinMessages.WM_COPYDATA:
                    {
                        try
                        {
                            NativeHelpers.COPYDATASTRUCT ds;
                            // The sender's dwData is read back as a WATCHDOG_MSG. Ids with no case
                            // here are ignored but still marked handled.
                            ds = (NativeHelpers.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeHelpers.COPYDATASTRUCT));
                            var wmMsg = (WATCHDOG_MSG)(int)ds.dwData;
                            switch (wmMsg)
                            {
                                case WATCHDOG_MSG.WATCHDOG_MSG_STATUS:
                                    {
                                        // The payload is a decimal light code. Convert.ToByte
                                        // throws on non-numeric text or values above 255, and the
                                        // outer catch logs it.
                                        var value = ds.lpData;
                                        Logger.Instance.Debug(ClassName, "WndProc", "****Receive light code:" + value, Array.Empty<object>());
                                        if (!string.IsNullOrWhiteSpace(value) && hidHandle != null)
                                        {
                                            byte cmdCode = Convert.ToByte(value);
                                            foreach (var dev in dicDevice.Values)
                                            {
                                                if (dev.hidIndex >= 0 && (string.Compare(dev.usagePage,"0xFF61", true) == 0 || string.Compare(dev.usagePage, "0xFF00", true) == 0))
                                                {
                                                    Logger.Instance.Debug(ClassName, "WndProc", $"****Write light code to device:{cmdCode}", System.Array.Empty<object>());
                                                    //20 = red, 21=green, 22=off green blink, 23 red blink
                                                    byte byteData = (byte)(cmdCode + 0x30);
                                                    System.Diagnostics.Trace.WriteLine("--------------byteData:" + byteData.ToString());
                                                    HidHelper.HcDll_WriteDevice(hidHandle, dev.hidIndex, byteData);
                                                }
                                            }
                                            //Restore the device to default setting(red on) if Transcribe is end.
                                            if (cmdCode == 1) //LED short blink, restore
                                            {
                                                // working status would be end if the "restore the device to default setting" doesn't send to the device
                                                tm.Start();
                                            }
                                        }
                                        break;
                                    }
                                case MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_FW_VERSION:
                                    {
                                        Logger.Instance.Debug(ClassName, "WndProc", $"WATCHDOG_MSG_FW_VERSION: dicDevice.Count={dicDevice.Count}", System.Array.Empty<object>());
                                        // Three paths. With no devices, an empty payload is sent.
                                        // If any device already has a version, devices are queried
                                        // again one by one. Otherwise one payload is built from
                                        // all known versions.
                                        if (dicDevice.Count > 0)
                                        {
                                            var hid = dicDevice.Values.Where(o => !string.IsNullOrWhiteSpace(o.fwVersion)).FirstOrDefault();
                                            if (hid != null)
                                            {
                                                foreach (var dev in dicDevice.Values)
                                                {
                                                    // The version for PID A073 comes from MCPPlusHelper
                                                    // rather than from the device and is sent with its
                                                    // serial number. The comparison ignores case.
                                                    if (string.Compare(dev.pid, "0XA073", true) == 0)
                                                    {
                                                        Dictionary<string, object> dicCmd2 = new Dictionary<string, object>();
                                                        dev.fwVersion = MCPPlusHelper.Instance.GetVersion();
                                                        dicCmd2[dev.devType] = dev.fwVersion;
                                                        dicCmd2["serial_num"] = dev.serialNum;
                                                        SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_FW_VERSION, dicCmd2);
                                                    }

                                                    // A047 devices always get an empty FW_VERSION
                                                    // payload and are not queried.
                                                    if (string.Compare(dev.pid, "0xA047", true) == 0)
                                                    {
                                                        Dictionary<string, object> dicCmd3 = new Dictionary<string, object>();

                                                        SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_FW_VERSION, dicCmd3);
                                                        continue;
                                                    }
                                                    if (string.Compare(dev.usagePage, "0xFF61", true) == 0)
                                                    {
                                                        continue;
                                                    }
                                                    // Goes through the single-Tag timer, so only the
                                                    // last device queued here is actually queried.
                                                    GetVersionByCustomizedWay(dev);
                                                }
                                            }
                                            else
                                            {
                                                Dictionary<string, object> dicCmd = new Dictionary<string, object>();
                                                foreach (var dev in dicDevice.Values)
                                                {
                                                    if(string.Compare(dev.pid, "0XA073", true) == 0)
                                                    {
                                                        dev.fwVersion = MCPPlusHelper.Instance.GetVersion();
                                                    }

                                                    if (!string.IsNullOrWhiteSpace(dev.fwVersion))
                                                    {
                                                        // Versions are keyed by model, but serial_num is one
                                                        // key, so with several devices the last device with
                                                        // a version sets it.
                                                        dicCmd[dev.devType] = dev.fwVersion;
                                                        dicCmd["serial_num"] = dev.serialNum;
                                                    }
                                                }
                                                SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_FW_VERSION, dicCmd);
                                            }
                                        }
                                        else
                                        {
                                            Dictionary<string, object> dicCmd2 = new Dictionary<string, object>();
                                            SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_FW_VERSION, dicCmd2);
                                        }
                                    }
                                    break;
                                case WATCHDOG_MSG.WATCHDOG_MSG_REFRESH_FW_VERSION:
                                    {
                                        Logger.Instance.Debug(ClassName, "WndProc", "WATCHDOG_MSG_REFRESH_FW_VERSION:" + ds.lpData, System.Array.Empty<object>());
                                        
                                        // Only devices that already report a version take the new
                                        // value from the payload text.
                                        foreach (var dev in dicDevice.Values)
                                        {
                                            if (!string.IsNullOrWhiteSpace(dev.fwVersion))
                                            {
                                                dev.fwVersion = ds.lpData;
                                            }
                                        }
                                        // Queued as an arrival so the usual stop, one-second delay
                                        // and rescan follow. The arrival guard drops it if a
                                        // rescan is already pending.
                                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                            Instance_StateChanged(true); //fw updateTool will stop huid lib, listening thread stops. So need to re-start listening thread
                                            
                                        }));
                                    }
                                    break;
                                case MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_GET_DEVICE_DETECTED:
                                    {
                                        Dictionary<string, object> dicCmd = new Dictionary<string, object>();
                                        // Replies with every recorded detection-only PID joined by
                                        // commas, for example "A1,B2". The list is empty text if
                                        // none were seen.
                                        dicCmd["pids"] = string.Join(",", lstDectedDevice);

                                        SendMsg((int)MainWindow.WATCHDOG_MSG.WATCHDOG_MSG_DEVICE_DETECTED, dicCmd);
                                        Logger.Instance.Debug(ClassName, "WndProc", ", case: WATCHDOG_MSG_DEVICE_DETECTED occurs", Array.Empty<object>());
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.Fatal(ClassName, "WndProc", ex.Message ?? "", Array.Empty<object>());
                        }
                        handled = true;
                    }
                    break;
                case 0x0219:
                    {
                        try
                        {
                            // Passed on to DeviceDetector, which was registered for these
                            // notifications in MainWindow_Loaded. Errors are logged so the window
                            // procedure keeps running.
                            DeviceDetector.Instance.ProcessWinMessage(msg, wParam, lParam);
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.Fatal(ClassName, "WndProc", ex.Message ?? "", Array.Empty<object>());
                        }
                        handled = true;
                    }
                    break;
            }
            // Always zero. Marking handled keeps WPF from processing these two messages further.
            return ret;
        }
    }
}
