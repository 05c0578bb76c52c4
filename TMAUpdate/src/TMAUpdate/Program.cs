using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Evritra.Voice.Common;
using Evritra.Voice.MeetingAssistant.Upgrade;
using TMAUpdate.Common;

namespace TMAUpdate
{
    /// <summary>
    /// TMAUpdate.exe, started by the app with one of the CommandLineArgs: checks the update feed,
    /// tells the running app the result (MessageDefination, by WM_COPYDATA to its main window, as a
    /// second app instance passes its arguments on), and with update_direct downloads the package
    /// the feed names and runs it with the feed's install arguments. The exit code is an
    /// UpdateErrorCode.
    /// </summary>
    public static class Program
    {
        private const string ClassName = nameof(Program);
        private const string AppWindowTitle = "MeetingAssistantMainWindow";

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        public static int Main(string[] args)
        {
            Logger.Instance.LoadConfig2(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Evritra\log\MtaUpdate.DotNet.log"), "TMAUpdate", LogLevel.OFF.ToString());
            string argument = args.Length > 0 ? args[0] : "";
            UpdateErrorCode result;
            try
            {
                result = Run(argument);
            }
            catch (Exception ex)
            {
                // A feed version that System.Version cannot read throws out of UpgradeChecker.Check.
                Logger.Instance.Error(ClassName, "Main", "Failed for {0}", ex.Message);
                result = UpdateErrorCode.ERR_Unknow;
            }
            Logger.Instance.Info(ClassName, "Main", "End, argument={0}, result={1}", argument, result);
            return (int)result;
        }

        private static UpdateErrorCode Run(string argument)
        {
            if (argument != CommandLineArgs.CheckOnly && argument != CommandLineArgs.CheckAndPrompt
                && argument != CommandLineArgs.PromptOnly && argument != CommandLineArgs.UpdateDirect)
            {
                Logger.Instance.Error(ClassName, "Run", "Unknown argument={0}", argument);
                return UpdateErrorCode.ERR_Unknow;
            }
            var checker = new UpgradeChecker();
            bool hasNewVersion = checker.Check();
            NotifyApp(hasNewVersion ? MessageDefination.NewVersionDetected : MessageDefination.NoNewVersionDetected);
            if (checker.UpdateInfo == null || !checker.UpdateInfo.IsValid())
            {
                return UpdateErrorCode.ERR_NoUpdateInfo;
            }
            if (argument != CommandLineArgs.UpdateDirect || !hasNewVersion)
            {
                return UpdateErrorCode.Succeed;
            }
            string package = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(checker.UpdateInfo.DownloadURL).LocalPath));
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(checker.UpdateInfo.DownloadURL, package);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "Run", "Download failed for {0}", ex.Message);
                File.Delete(package);
                return UpdateErrorCode.ERR_Download_Failed;
            }
            try
            {
                Process.Start(package, checker.UpdateInfo.InstallArguments ?? "");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "Run", "Install failed for {0}", ex.Message);
                return UpdateErrorCode.ERR_Install_Failed;
            }
            return UpdateErrorCode.Succeed;
        }

        /// <summary>
        /// Sends the text to the app's main window, which hands it to ParseCommandLineArg; without
        /// a running app (or without user32) nothing is sent.
        /// </summary>
        private static void NotifyApp(string message)
        {
            try
            {
                IntPtr hWnd = NativeHelper.FindWindow(null, AppWindowTitle);
                if (hWnd == IntPtr.Zero)
                {
                    Logger.Instance.Info(ClassName, "NotifyApp", "The app is not running, {0} not sent.", message);
                    return;
                }
                var data = new COPYDATASTRUCT
                {
                    dwData = IntPtr.Zero,
                    lpData = message,
                    cbData = Encoding.Default.GetBytes(message).Length + 1
                };
                SendMessage(hWnd, NativeHelper.WM_COPYDATA, IntPtr.Zero, ref data);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "NotifyApp", "Failed for {0}", ex.Message);
            }
        }
    }
}
