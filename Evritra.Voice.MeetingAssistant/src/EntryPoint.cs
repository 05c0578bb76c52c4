/*
 * Starts the application. It checks the DLLs beside the executable and prepares per-user data and
 * logging. It then either runs the WPF app in this process or hands off to a copy that is already
 * running. When started from a toast notification, the main thread blocks on
 * NotificationActionWait while OnNotifyAction, on its own STA thread, reads the toast's arguments
 * and decides whether to continue. ContinueRunApplication first lets a restart request wait out or
 * kill older copies. It then either creates the App or forwards the chosen command-line argument
 * to the existing copy's main window, with the static argument array and two wait handles as
 * shared state.
 */
using Evritra.CertificateValidation;
using Evritra.Voice.Common;
using Evritra.Voice.Common.LUDP;
using Evritra.Voice.Notification;
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Evritra.Voice.MeetingAssistant
{
    public class EntryPoint
    {
        /// <summary>
        /// Tag passed as the first argument of each log call in this class except
        /// GetRunningInstances, which uses "App.cs".
        /// </summary>
        private static readonly string ClassName = "EntryPoint";

        /// <summary>
        /// Manual-reset and initially unsignaled; once OnNotifyAction sets it, the main thread's
        /// WaitOne returns and Main can finish.
        /// </summary>
        private static EventWaitHandle NotificationActionWait = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// Keeps Main's arguments for ContinueRunApplication, which may run later on the
        /// notification thread instead of from Main.
        /// </summary>
        private static string[] S_Args;

        /// <summary>
        /// Reset and set only by HandleRestartClientEvent, where its timed waits act as pauses
        /// between polls for other copies.
        /// </summary>
        private static ManualResetEvent _checkProcessInstanceEvent = new ManualResetEvent(false);

        /// <summary>
        /// WPF needs an STA thread; this attribute covers the direct launch path, and
        /// OnNotifyAction creates its own STA thread for the toast path.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Setup failures in this block are swallowed, so startup goes on to the launch logic;
            // only a false DLL check ends Main here.
            try
            {
                // A false result returns before any folder, config or logging is touched, so
                // nothing is written or logged.
                if (!IsDllSigned())
                {
                    return;
                }

                var appdataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Evritra\ThinkPlus Meeting Assistant\");
                if (!Directory.Exists(appdataPath))
                {
                    Directory.CreateDirectory(appdataPath);
                }

                // A config left in the machine-wide data folder is moved to the per-user folder
                // only when the per-user copy is absent, so an existing user config is never
                // overwritten.
                if (!File.Exists(Path.Combine(appdataPath, "MTA.conf")))
                {
                    var oldSetingFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        @"Evritra\ThinkPlus Meeting Assistant\MTA.conf");
                    if (File.Exists(oldSetingFilePath))
                    {
                        File.Move(oldSetingFilePath, Path.Combine(appdataPath, "MTA.conf"));
                    }
                }

                ClientConfigManager.Instance.Init();

                var version = Assembly.GetEntryAssembly().GetName().Version;

                Logger.Instance.LoadConfig2(Path.Combine(appdataPath, @"log\MtaMain.DotNet.log"), App.APP_EXE_NAME,
                    "OFF");

                Logger.Instance.Info(ClassName, "Main",
                    $"Init ludp {LudpWapper.Instance.DevId}");

                NativeModelWrapper.InitAppdata(appdataPath, "ThinkPlus Meeting Assistant", $"{version.Major}.{version.Minor}.{version.Build}");
            }
            catch (Exception)
            {
            }


            // Launch errors are logged instead of rethrown, so Main returns normally after a
            // failure.
            try
            {
                S_Args = args;
                LUDPOnAppLaunch(args);

                if (IsToastActived(args))
                {
                    Logger.Instance.Info(ClassName, "Main", "IsToastActived is true.");
                    // Removing before adding keeps the handler from being attached twice.
                    NotificationAgent.Instance.ActionEvent -= OnNotifyAction;
                    NotificationAgent.Instance.ActionEvent += OnNotifyAction;
                    // Blocks the main thread until OnNotifyAction sets the handle; Main then
                    // returns.
                    NotificationActionWait.WaitOne();
                }
                else
                {
                    ContinueRunApplication();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "Main", $"Failed for {ex.Message}");
            }
        }

        /// <summary>
        /// 检查DLL文件是否已签名
        /// </summary>
        /// <returns>当所有DLL文件都已签名时返回true，否则返回false</returns>
        private static bool IsDllSigned()
        {
            // Any exception, from enumerating files or from validation, makes the method return
            // false through the catch below.
            try
            {
                // Hardcoded allowed DLL list for security
                var allowedDllList = new HashSet<string>
                {
                    "concrt140.dll", "hclient.dll", "interop.uiautomationclient.dll", 
                    "inthehand.net.personal.dll", "evritra.assemblyvalidation.native.dll", 
                    "evritra.certificatevalidation.dll", "evritra.certificatevalidation.native.dll",
                    "evritra.voice.common.dll", "evritra.voice.datamodels.dll", 
                    "evritra.voice.localization.dll", "evritra.voice.notification.dll", 
                    "evritra.voice.systemcontroller.dll", "evritra.voice.windowmanagement.dll", 
                    "libglog.dll", "log4net.dll", "ludp.dll",
                    "microsoft.bcl.asyncinterfaces.dll", "microsoft.toolkit.uwp.notifications.dll", 
                    "microsoft.visualstudio.threading.dll", "microsoft.visualstudio.validation.dll",
                    "microsoft.web.webview2.core.dll", "microsoft.web.webview2.winforms.dll",
                    "microsoft.web.webview2.wpf.dll", "microsoft.win32.registry.dll", 
                    "microsoft.windowsapicodepack.dll", "microsoft.windowsapicodepack.shell.dll",
                    "microsoft.xaml.behaviors.dll", "modelmcpplussdk.dll",
                    "msvcp140.dll", "nativemodel.dll", "naudio.asio.dll", "naudio.core.dll",
                    "naudio.dll", "naudio.midi.dll", "naudio.wasapi.dll", "naudio.winforms.dll", 
                    "naudio.winmm.dll", "newtonsoft.json.dll", "querystring.netcore.dll",
                    "restsharp.dll", "soundtouch_x64.dll",
                    "system.buffers.dll", "system.memory.dll", "system.numerics.vectors.dll", 
                    "system.runtime.compilerservices.unsafe.dll", "system.security.accesscontrol.dll",
                    "system.security.principal.windows.dll", "system.text.encodings.web.dll",
                    "system.text.json.dll", "system.threading.tasks.extensions.dll",
                    "system.valuetuple.dll", "vcruntime140.dll", "vcruntime140_1.dll", 
                    "voiceservicecontroller.dll", "voicespeechservice.dll",
                    "voiceviewmodel.dll", "webview2loader.dll", "wpfanimatedgif.dll"
                    // Note: System.Runtime.WindowsRuntime.dll is Microsoft-signed and will be excluded
                };

                // Only the executable's own folder is scanned; DLLs in subfolders are not checked.
                var exeFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var allDllFiles = Directory.GetFiles(exeFolderPath, "*.dll", SearchOption.TopDirectoryOnly);

                // Collect the DLL file names and exclude Microsoft-signed DLLs
                var actualDllSet = new HashSet<string>();
                foreach (var filePath in allDllFiles)
                {
                    var fileName = Path.GetFileName(filePath);
                    // Names keep their disk casing here; the allow-list test lowercases them, so
                    // "NAudio.dll" matches "naudio.dll".
                    actualDllSet.Add(fileName);
                }

                // Remove Microsoft-signed DLLs from validation
                actualDllSet.Remove("System.Runtime.WindowsRuntime.dll"); // Microsoft-signed

                // Every remaining DLL must be on the list; a single unknown name, such as an extra
                // DLL copied beside the executable, fails the whole check.
                foreach (var item in actualDllSet)
                {
                    if (!allowedDllList.Contains(item.ToLower()))
                    {
                        return false;
                    }
                }

                // Define files to validate with expected trust status
                var validationParameters = new List<string>(){
                    "hclient.dll",
                    "NativeModel.dll",
                    "ludp.dll"
                }; // These outputs specific TrustStatus

                // Both groups are checked only for files that exist, so a listed DLL that is
                // absent is skipped and does not fail the check.
                var validationParameters2 = new List<string>() { 
                    "WebView2Loader.dll",
                    "System.Runtime.WindowsRuntime.dll" //System.Runtime.WindowsRuntime.dll is signed by Microsoft
                }; // These outputs TrustStatus.Valid

                // Validate critical system files against their expected certificates
                foreach (var fileName in validationParameters)
                {
                    string filePath = Path.Combine(exeFolderPath, fileName);
                    if (File.Exists(filePath))
                    {
                        // Files in the first group must report exactly TrustStatus.Default; any
                        // other status fails.
                        var status = Evritra.CertificateValidation.FileValidator.GetTrustStatus(filePath);
                        if (status != TrustStatus.Default)
                        {
                            return false;
                        }
                    }
                }

                // Validate files that should have TrustStatus.Valid
                foreach (var fileName in validationParameters2)
                {
                    string filePath = Path.Combine(exeFolderPath, fileName);
                    if (File.Exists(filePath))
                    {
                        // Files in the second group must report exactly TrustStatus.Valid.
                        var status = Evritra.CertificateValidation.FileValidator.GetTrustStatus(filePath);
                        if (status != TrustStatus.Valid)
                        {
                            return false;
                        }
                    }
                }

                // Reached only when every name passed the allow list and every present listed file
                // had its expected status.
                return true; 
            }
            catch
            {
                // If validation process fails, assume file is not signed
                return false;
            }
        }

        private static void LUDPOnAppLaunch(string[] args)
        {
            Logger.Instance.Info(ClassName, "LUDPOnAppLaunch", "Begin");
            try
            {
                // Environment.GetCommandLineArgs puts the executable path first, so a length of 1
                // means no arguments were given.
                string[] cmdargs = Environment.GetCommandLineArgs();
                if (cmdargs != null)
                {
                    if (cmdargs.Length == 1)
                    {
                        // Runs in the background so startup does not wait on this call; the log
                        // line is written only after the call returns.
                        Task.Run(() =>
                        {
                            LudpWapper.Instance.AppLaunchManual();
                            Logger.Instance.Info(ClassName, "LUDPOnAppLaunch", ", No args. App is launched manually by user");
                        });
                        return;
                    }
                    else
                    {
                        // Substring match: any argument containing the marker counts, and only the
                        // first match triggers the call. With arguments but no marker, neither
                        // call is made.
                        foreach (var arg in cmdargs)
                        {
                            if (!string.IsNullOrEmpty(arg) && arg.Contains("tma:silent"))
                            {
                                Task.Run(() =>
                                {
                                    LudpWapper.Instance.AppLaunchAuto();
                                    Logger.Instance.Info(ClassName, "LUDPOnAppLaunch", ", Arg matched. App is launched automatically by bkproc");
                                });
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Info(ClassName, "LUDPOnAppLaunch", $"Failed for {ex.Message}");
            }
            Logger.Instance.Info(ClassName, "LUDPOnAppLaunch", "End and return null");
        }

        private static bool IsToastActived(string[] args)
        {
            bool ret = false;
            // Whole-argument match ignoring case, so "-toastactivated" counts but
            // "-ToastActivated=1" does not.
            foreach (string tt in args)
            {
                if (tt.Equals("-ToastActivated", StringComparison.OrdinalIgnoreCase))
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        private static void OnNotifyAction(string invokedArgs)
        {
            // A new STA thread is used because ContinueRunApplication may create and run the WPF
            // App on it; the handler unsubscribes first, so only the first action is handled.
            Thread thread = new Thread(new ThreadStart(delegate
            {
                NotificationAgent.Instance.ActionEvent -= OnNotifyAction;
                if (!string.IsNullOrEmpty(invokedArgs))
                {
                    // Parses key=value pairs separated by ';'. For example "action=open;id=7"
                    // gives action=open and id=7. A part without '=' gets an empty value, and in
                    // "a=b=c" only "b" is kept.
                    var invokedArgParts = invokedArgs.Split(';');
                    if (invokedArgParts != null && invokedArgParts.Length > 0)
                    {
                        var message = new Dictionary<string, string>();
                        for (int i = 0; i < invokedArgParts.Length; i++)
                        {
                            var parameters = invokedArgParts[i].Split('=');
                            // Dictionary.Add throws if a key appears twice, and nothing in this
                            // delegate catches it.
                            message.Add(parameters[0], parameters.Length > 1 ? parameters[1] : "");
                        }
                        // Without an "action" key nothing is started; the handle is still set
                        // below and Main returns.
                        if (message.Count > 0 && message.ContainsKey("action"))
                        {
                            // Any action other than exactly "dismiss", compared case-sensitively,
                            // continues startup.
                            if (message["action"] != "dismiss")
                            {
                                ContinueRunApplication();
                            }
                            else
                            {
                                Logger.Instance.Info(ClassName, "OnNotifyAction", "invokedArgs is dismiss so exit.");
                            }
                        }
                    }
                }
                else
                {
                    // Null or empty arguments continue startup.
                    Logger.Instance.Info(ClassName, "OnNotifyAction", "invokedArgs is Null");
                    ContinueRunApplication();
                }
                // Reached after ContinueRunApplication returns, that is after the App's Run
                // returns or after forwarding to another copy; it releases the main thread.
                NotificationActionWait.Set();
            }));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private static void ContinueRunApplication()
        {
            Logger.Instance.Info(ClassName, "ContinueRunApplication", "Begin");
            try
            {
                // Takes the first argument carrying one of the recognised markers, or an empty
                // string.
                string commandLineArg = GetCommandLineArgs(S_Args); 
                // Runs before the instance check so that, for a restart, older copies have exited
                // or been killed and this process then starts its own App.
                HandleRestartClientEvent(commandLineArg);

                // A false result means the process scan threw; startup stops instead of possibly
                // opening a second copy.
                var (success, process) = GetRunningInstance();
                if (!success)
                {
                    Logger.Instance.Error(ClassName, "ContinueRunApplication", "GetRunning process failed, exit process");
                    return;
                }

                if (process == null)
                {
                    var app = new App(commandLineArg);

                    // The shared resource dictionary is merged into the application resources
                    // before Run, so it is in place when windows load.
                    var mergedDictionaries = new ResourceDictionary();
                    mergedDictionaries.Source = new Uri("pack://application:,,,/MeetingAssistant;component/Themes/ResourceDictionaries.xaml", UriKind.RelativeOrAbsolute);
                    app.Resources.MergedDictionaries.Add(mergedDictionaries);

                    // With explicit shutdown the app keeps running after its last window closes
                    // and ends only when Shutdown is called.
                    app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    app.Exit += App_Exit;
                    app.Run();
                }
                else
                {
                    // Another copy owns the UI; this process only forwards the argument and then
                    // returns.
                    HandleRunningInstance(process, commandLineArg);
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ContinueRunApplication", $"Failed for {ex.Message}");
            }

            Logger.Instance.Info(ClassName, "ContinueRunApplication", "End");
        }

        private static void App_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                Logger.Instance.Info(ClassName, "App_Exit", $"ApplicationExitCode={e.ApplicationExitCode}.");
                // Killing the current process ends it even if foreground threads remain, such as
                // the main thread blocked on NotificationActionWait in the toast path.
                Process currentProcess = Process.GetCurrentProcess();
                if (currentProcess != null)
                {
                    Logger.Instance.Info(ClassName, "App_Exit", $"currentProcess, Id={currentProcess.Id}, Name={currentProcess.ProcessName}.");
                    currentProcess.Kill();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "App_Exit", $"Failed for {ex.Message}");
            }
        }

        /// <summary>
        /// Returns (false, null) if the scan throws, (true, null) when no other copy is found, and
        /// (true, process) for the first match. Paths are compared ignoring case here but exactly
        /// in GetRunningInstances.
        /// </summary>
        public static (bool, Process) GetRunningInstance()
        {
            try
            {
                Process current = Process.GetCurrentProcess();
                string currentFileName = current.MainModule.FileName;
                foreach (Process process in Process.GetProcessesByName(current.ProcessName))
                {
                    // An instance counts as ours only if it has the same process name and the same
                    // executable path, compared case-insensitively.
                    if (IsOtherInstance(process, current, currentFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Instance.Info(ClassName, "GetRunningInstance", $"Get running instance={process.Id}.");
                        return (true, process);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetRunningInstance", $"Failed for {ex.Message}");
                return (false, null);
            }
            return (true, null);
        }

        /// <summary>
        /// Finds the main window by its title and sends the argument only when that window's owning
        /// process Id equals the given instance's Id. A window with the same title in another
        /// process gets nothing.
        /// </summary>
        public static void HandleRunningInstance(Process instance, string commandLineArg)
        {
            string appName = "MeetingAssistantMainWindow";
            var hWnd = NativeHelper.FindWindow(null, appName);

            NativeHelper.GetWindowThreadProcessId(hWnd, out int processId);
            if (processId == instance.Id)
            {
                NativeHelper.SendMessage(hWnd.ToInt32(), commandLineArg);
            }
        }

        private static string GetCommandLineArgs(string[] args)
        {
            Logger.Instance.Info(ClassName, "GetCommandLineArgs", "Begin");
            string commandLine = "";
            try
            {
                string[] cmdargs = Environment.GetCommandLineArgs();
                if (cmdargs != null)
                {
                    foreach (var arg in cmdargs)
                    {
                        if (!string.IsNullOrEmpty(arg))
                        {
                            // Substring matches return the whole argument, so "--x=amm:subtitle"
                            // returns that full string. Only the first matching argument is used,
                            // and no match gives "".
                            if (arg.Contains("amm:translation")
                                || arg.Contains("amm:subtitle")
                                || arg.Contains("amm:restart")
                                || arg.Contains("amm:silent")
                                || arg.Contains("FromSmartKey"))
                            {
                                Logger.Instance.Info(ClassName, "GetCommandLineArgs", $"End and return {arg}");
                                commandLine = arg;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Info(ClassName, "GetCommandLineArgs", $"Failed for {ex.Message}");
            }
            Logger.Instance.Info(ClassName, "GetCommandLineArgs", "End and return null");
            return commandLine;
        }

        /// <summary>
        /// Returns true only when a restart request was processed without an exception; any other
        /// command line gives false.
        /// </summary>
        private static bool HandleRestartClientEvent(string commandLine)
        {
            Logger.Instance.Info(ClassName, "HandleRestartClientEvent", $"Begin commandLine={commandLine}");

            int retryCount = 0;
            bool handled = false;
            try
            {
                // Uses equality, not Contains: only an argument that is exactly "amm:restart",
                // ignoring case, starts the wait.
                if (!string.IsNullOrEmpty(commandLine) && commandLine.Equals("amm:restart", StringComparison.OrdinalIgnoreCase))
                {
                    // Reset so the timed waits below pause for their full length; the event is set
                    // again after the loop.
                    _checkProcessInstanceEvent.Reset();
                    
                    List<Process> processes = GetRunningInstances();
                    if (processes.Count() > 0)
                    {
                        Logger.Instance.Info(ClassName, "HandleRestartClientEvent", "Other client process is detected, waiting for 3 seconds.");
                        // First grace period of up to 3 seconds for older copies to exit on their
                        // own.
                        _checkProcessInstanceEvent.WaitOne(TimeSpan.FromSeconds(3));
                        processes = GetRunningInstances();
                    }
                    Logger.Instance.Info(ClassName, "HandleRestartClientEvent", $"Number of other client process is {processes.Count()}.");

                    // Polls once a second. After four failed polls retryCount is 4, and the next
                    // pass kills whatever remains. For example, a copy that never exits is killed
                    // after about 3 + 4 × 1 = 7 seconds.
                    while (processes.Count() > 0)
                    {
                        if (retryCount >= 4)
                        {
                            foreach (var item in processes)
                            {
                                Logger.Instance.Info(ClassName, "HandleRestartClientEvent", $"Try to kill process, Id={item.Id}.");
                                // If Kill throws, control jumps to the catch, handled becomes
                                // false and later processes in the list are left running.
                                item.Kill();
                            }

                            break;
                        }

                        _checkProcessInstanceEvent.WaitOne(TimeSpan.FromSeconds(1));
                        processes = GetRunningInstances();
                        retryCount++;
                    }

                    _checkProcessInstanceEvent.Set();
                    handled = true;
                }
            }
            catch (Exception ex)
            {
                handled = false;
                Logger.Instance.Error(ClassName, "HandleRestartClientEvent", $"Failed for {ex.Message}");
            }

            Logger.Instance.Info(ClassName, "HandleRestartClientEvent", $"End handled={handled.ToString()}");
            return handled;
        }

        /// <summary>
        /// 获取正在运行的MTA进程
        /// </summary>
        public static List<Process> GetRunningInstances()
        {
            try
            {
                Process current = Process.GetCurrentProcess();
                string currentFileName = current.MainModule.FileName;
                // Exact-case path comparison; a failure is logged and an empty list is returned,
                // which the restart loop treats as no other copies.
                return Process.GetProcessesByName(current.ProcessName).Where(p => IsOtherInstance(p, current, currentFileName, StringComparison.Ordinal)).ToList();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("App.cs", "GetRunningInstances", $"Failed for {ex.Message}");
            }
            return new List<Process>();
        }

        /// <summary>
        /// A process other than the current one, running the same executable. A process whose
        /// MainModule the caller cannot read, such as one in another user's session, does not count.
        /// </summary>
        private static bool IsOtherInstance(Process process, Process current, string currentFileName, StringComparison comparison)
        {
            try
            {
                // The Id test drops the current process, which GetProcessesByName also returns.
                return process.Id != current.Id && process.MainModule.FileName.Equals(currentFileName, comparison);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
