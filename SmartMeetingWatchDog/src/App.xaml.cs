/*
 * Runs the watchdog's WPF startup. Before any window appears, it checks the DLLs beside the
 * executing assembly against a name allowlist and signature checks, and shuts the app down if that
 * fails. When the check passes, it kills other processes with the daemon name, hooks the
 * dispatcher's unhandled-exception event, points the logger at a file under local app data, calls
 * the configuration loader and shows the main window. Main creates the App and runs it on an STA
 * thread. The class also exposes fixed model-name strings, a smart-key option and a folder helper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using Evritra.CertificateValidation;
using Evritra.Voice.Common;
using TrustStatus = Evritra.CertificateValidation.TrustStatus;

namespace SmartMeetingWatchDog;

public class App : System.Windows.Application
{
    #region Constants
    /// <summary>
    /// Tag passed as the first argument to every Logger call in this class.
    /// </summary>
    public const string ClassName = "App";

    public const string APP_EXE_NAME = "MeetingAssistant";
    public const string APP_Process_NAME = "MeetingAssistant";
    /// <summary>
    /// Process name searched for when killing other instances at startup, and passed to the logger
    /// as its name.
    /// </summary>
    public const string APP_SERVICE_EXE_NAME = "MeetingAssistantDaemon";
    #endregion
    #region enum and property functions
    /// <summary>
    /// Fixed model identifier strings. Each getter returns a constant, so callers can compare
    /// device model names against them.
    /// </summary>
    public static string ModelMCP01
    {
        get { return "MCP01"; }
    }

    public static string ModelMCL01
    {
        get { return "MCL01"; }
    }

    public static string ModelENC
    {
        get { return "ENC"; }
    }

    public static string ModelMCPPlus
    {
        get { return "MCPPlus"; }
    }

    public enum SmartKeyOption
    {
        LaunchRecording = 0,
        LaunchTranscrible = 1,
        LaunchTranslation = 2,
        LaunchMeetingAssitant = 3
    }

    /// <summary>
    /// Process-wide default choice for the smart key. It is a mutable static field, so any code can
    /// change it.
    /// </summary>
    public static SmartKeyOption SmartKeyOp = SmartKeyOption.LaunchMeetingAssitant;

    /// <summary>
    /// Each read creates the folder under local app data if it is missing, so callers can write
    /// into the returned path right away. It is not the folder the logger uses in OnStartup.
    /// </summary>
    public static string AppFolder
    {
        get
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var appFolder = Path.Combine(appDataFolder, "ExampleVendor", "MeetingAssistant");
            if (!Directory.Exists(appFolder)) Directory.CreateDirectory(appFolder);
            return appFolder;
        }
    }
    #endregion

    /// <summary>
    /// The try block is empty, so the method currently does nothing. The catch only logs the
    /// exception message.
    /// </summary>
    public static void LoadAppConfiguration()
    {
        try
        {
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(ClassName, MethodBase.GetCurrentMethod().Name, ", Exception " + ex.Message);
        }
    }

    /// <summary>
    /// Returns true only when every top-level DLL beside the executing assembly has an allowlisted
    /// name and the listed native DLLs pass their trust checks. Any exception returns false, so a
    /// failed check stops startup.
    /// </summary>
    private static bool IsDllSigned()
    {
        try
        {
            // Entries are lowercase because each file name is lowercased before lookup, which
            // makes the match case-insensitive.
            HashSet<string>? allowlist = new HashSet<string>()
            {
                //libraries
                "concrt140.dll",
                "hclient.dll",
                "interop.uiautomationclient.dll",
                "inthehand.net.personal.dll",
                "evritra.assemblyvalidation.native.dll",
                "evritra.certificatevalidation.dll",
                "evritra.certificatevalidation.native.dll",
                "evritra.voice.common.dll",
                "evritra.voice.datamodels.dll",
                "evritra.voice.localization.dll",
                "evritra.voice.notification.dll",
                "evritra.voice.systemcontroller.dll",
                "evritra.voice.windowmanagement.dll",
                "libglog.dll",
                "log4net.dll",
                "ludp.dll",
                "microsoft.bcl.asyncinterfaces.dll",
                "microsoft.toolkit.uwp.notifications.dll",
                "microsoft.visualstudio.threading.dll",
                "microsoft.visualstudio.validation.dll",
                "microsoft.web.webview2.core.dll",
                "microsoft.web.webview2.winforms.dll",
                "microsoft.web.webview2.wpf.dll",
                "microsoft.win32.registry.dll",
                "microsoft.windowsapicodepack.dll",
                "microsoft.windowsapicodepack.shell.dll",
                "microsoft.xaml.behaviors.dll",
                "modelmcpplussdk.dll",
                "msvcp140.dll",
                "nativemodel.dll",
                "naudio.asio.dll",
                "naudio.core.dll",
                "naudio.dll",
                "naudio.midi.dll",
                "naudio.wasapi.dll",
                "naudio.winforms.dll",
                "naudio.winmm.dll",
                "newtonsoft.json.dll",
                "querystring.netcore.dll",
                "restsharp.dll",
                "soundtouch_x64.dll",
                "system.buffers.dll",
                "system.memory.dll",
                "system.numerics.vectors.dll",
                "system.runtime.compilerservices.unsafe.dll",
                "system.security.accesscontrol.dll",
                "system.security.principal.windows.dll",
                "system.text.encodings.web.dll",
                "system.text.json.dll",
                "system.threading.tasks.extensions.dll",
                "system.valuetuple.dll",
                "vcruntime140.dll",
                "vcruntime140_1.dll",
                "voiceservicecontroller.dll",
                "voicespeechservice.dll",
                "voiceviewmodel.dll",
                "webview2loader.dll",
                "wpfanimatedgif.dll",
            };

            // Holds the result of the most recent FileValidator call.
            var checkOutcome = new TrustStatus();
            
            string fullPathToCurrentExecutable = Assembly.GetExecutingAssembly().Location;
            string currentDir = Path.GetDirectoryName(fullPathToCurrentExecutable);
            // Only the executable's own folder is scanned. DLLs in subfolders are neither checked
            // nor rejected.
            string[] dllFiles = Directory.GetFiles(currentDir, "*.dll", SearchOption.TopDirectoryOnly);

            HashSet<string> dllSet = new HashSet<string>();
            
            foreach (string filePath in dllFiles)
            {
                string fileName = Path.GetFileName(filePath);
                dllSet.Add(fileName);
            }

            //System.Runtime.WindowsRuntime was not added by default (but found in some builds) - Release
            dllSet.Remove("System.Runtime.WindowsRuntime.dll");

            foreach (string fileName in dllSet)
            {
                // One unknown DLL name is enough to fail the whole check. For example, an extra
                // "foo.dll" makes the method return false before any signature check runs.
                if (!allowlist.Contains(fileName.ToLower()))
                {
                    return false;
                }
            }

            // Each of these DLLs must return TrustStatus.Success.
            List<string> dllsToVerify_RequireExpectedPublisher = new List<string>()
            {
                "hclient.dll",
                "NativeModel.dll",
                "ludp.dll"
            };

            // These DLLs must return TrustStatus.CaseNotEnforced. Success or any other status
            // fails the check.
            List<string> dllsToVerify_RequireExpectedPublisherOrOnlyMicrosoftAsSubject = new List<string>()
            {
                "WebView2Loader.dll",
                "System.Runtime.WindowsRuntime.dll",
            };


            foreach (string dll in dllsToVerify_RequireExpectedPublisher)
            {
                var fullPathToDllToVerify = Path.Combine(currentDir, dll);
                // A DLL on either list that is absent is skipped, not treated as a failure.
                if (File.Exists(fullPathToDllToVerify))
                {
                    checkOutcome = FileValidator.GetTrustStatus(fullPathToDllToVerify);
                    if (checkOutcome != TrustStatus.Success)
                    {
                        return false;
                    }
                }
            }

            foreach (string dll in dllsToVerify_RequireExpectedPublisherOrOnlyMicrosoftAsSubject)
            {
                var fullPathToDllToVerify = Path.Combine(currentDir, dll);
                if (File.Exists(fullPathToDllToVerify))
                {
                    checkOutcome = FileValidator.GetTrustStatus(fullPathToDllToVerify);
                    if (checkOutcome != TrustStatus.CaseNotEnforced)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        catch
        {
            // Handle any exceptions that might occur during the check.
            return false;
        }
    }


    /// <summary>
    /// The DLL check runs before base.OnStartup, so a failed check shuts the app down before any
    /// window or logger is set up.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        bool isSigned = IsDllSigned();
        if (!isSigned)
        {
            App.Current.Shutdown();
            return;
        }
        // If we are already running (process exists) we kill any old version and continue
        string appName = APP_SERVICE_EXE_NAME;
        Process[] processes = Process.GetProcessesByName(appName);
        // The current process is itself in the list, so more than one entry means other instances
        // exist. All of them are killed, not only the oldest.
        if (processes.Length > 1)
        {
            // kill if any but our pid.
            int pid = Process.GetCurrentProcess().Id;
            foreach (var p in processes)
            {
                if (p.Id != pid)
                {
                    p.Kill();
                }
            }
        }
        // Reached only after the DLL check passes and other instances are gone.
        base.OnStartup(e);

        DispatcherUnhandledException += App_DispatcherUnhandledException;

        var appFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ExampleVendor\\WellaRel Meeting Assistant\\");
        // The log path is built from appFolder, so the logger is configured before the first Info
        // call below.
        Logger.Instance.LoadConfig2(appFolder + "log\\MtaDaemon.DotNet.log", APP_SERVICE_EXE_NAME, "OFF");

        Logger.Instance.Info(ClassName, MethodBase.GetCurrentMethod().Name, ("App 启动"));

        LoadAppConfiguration();


        // Opens the only window this startup path creates.
        MainWindow mainWindow = new MainWindow();
        mainWindow.Show();



    }

    

    protected override void OnExit(ExitEventArgs e)
    {
        base.OnExit(e);
    }
        
    /// <summary>
    /// Logs the exception as Fatal but leaves e.Handled unset, so WPF's default handling of the
    /// exception still applies.
    /// </summary>
    private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        Logger.Instance.Fatal(ClassName, MethodBase.GetCurrentMethod().Name, ", Message: " + e.Exception.Message + ", StackTrace: " + e.Exception.StackTrace); 
    }


    /// <summary>
    /// WPF requires the UI thread to be single-threaded apartment. Run enters the dispatcher loop
    /// and then calls OnStartup.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        App app = new App();
        app.Run();
    }
}
