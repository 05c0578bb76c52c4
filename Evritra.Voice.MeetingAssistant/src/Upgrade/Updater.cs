/*
 * Downloads an XML update manifest, parses it, and compares its version with the installed version
 * read from the registry, keeping the result in UpgradeChecker's public fields.
 * Win32UpgradeController is a lazily created singleton that owns one checker, runs it in the
 * background from a one-shot timer or on request, and then either starts the updater executable
 * again with an argument if it is already running or raises UpgradeEvent when a newer version
 * exists. StartUpdate copies the updater and three DLLs into the user's local application data
 * folder and asks a Windows service to launch it. Initial must run first, because it creates the
 * checker that the check and query methods dereference.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.Common;

namespace Evritra.Voice.MeetingAssistant.Upgrade
{
    public class UpgradeChecker
    {
        private const string ClassName = "UpgradeChecker";
        /// <summary>
        /// Milliseconds, as HttpWebRequest.Timeout expects: 10 * 1000 gives ten seconds per
        /// attempt.
        /// </summary>
        private const int HttpRequestTimeout = 10 * 1000;
        /// <summary>
        /// Overwritten by every Check, including with false when the download or parse fails.
        /// </summary>
        public bool HasNewVersion;
        /// <summary>
        /// Replaced only when ParseDataXml succeeds, so after a failed check it still holds the
        /// previous manifest.
        /// </summary>
        public UpdateInfoData UpdateInfo;
        /// <summary>
        /// Chosen by Check when the "testupdate" update config flag is true.
        /// </summary>
        private readonly string _testUpdateInfoUrl = "https://updates.example/dtsw/test/MeetingAssistant/MeetingAssistant.xml";
        private readonly string _updateInfoUrl = "https://updates.example/dtsw/MeetingAssistant/MeetingAssistant.xml";

        /// <summary>
        /// Limits where Windows searches when loading wininet.dll for this import.
        /// </summary>
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.SafeDirectories)]
        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int description, int reservedValue);

        /// <summary>
        /// Any exception from the native call is logged and reported as offline; the description
        /// flags are discarded.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            try
            {
                int description;
                return InternetGetConnectedState(out description, 0);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "IsInternetAvailable", "Failed for " + e.Message);
                return false;
            }
        }

        private string DownLoadUpdateInfo(bool isTest)
        {
            string data = "";
            string url = isTest ? _testUpdateInfoUrl : _updateInfoUrl;
            // Up to three attempts, and connectivity is checked again before each one, so going
            // offline ends the loop and returns the empty string. Example: attempt 1 times out and
            // is logged, attempt 2 gets 200 and reads the body, and the break ends the loop.
            for (int i = 0; i < 3 && IsInternetAvailable(); ++i)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Timeout = HttpRequestTimeout;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Only statuses for which GetResponse does not throw reach this test; those
                    // that throw land in the outer catch. Either way the next attempt follows.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Logger.Instance.Info(ClassName, "DownLoadUpdateInfo", "Wait HttpWebResponse obj timeout");
                        response.Close();
                        response.Dispose();
                        continue;
                    }

                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("utf-8")))
                        {
                            try
                            {
                                // A failed read leaves data empty, but the break after finally
                                // still runs, so no retry follows a read error.
                                data = reader.ReadToEnd();
                            }
                            catch (Exception e)
                            {
                                Logger.Instance.Error(ClassName, "DownLoadUpdateInfo", "Failed for {0}", e.Message);
                            }
                            finally
                            {
                                // Closes reader and response here; the enclosing using blocks
                                // dispose the stream and reader again on exit.
                                reader.Close();
                                reader.Dispose();
                                response.Close();
                                response.Dispose();
                            }
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, "DownLoadUpdateInfo", "Failed for {0}", e.Message);
                }
            }
            // Empty string means no manifest was obtained; ParseDataXml turns that into null.
            return data;
        }

        /// <summary>
        /// Reads the children of every "meetingassistant" element, so a later element overwrites
        /// values from an earlier one, and unknown child names are ignored. Returns null for empty
        /// input or any exception, such as malformed XML, a bad forceUpdate value or an
        /// updateContent element without a lang attribute.
        /// </summary>
        private UpdateInfoData ParseDataXml(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading cannot fetch external DTDs or entities.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(data);
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("meetingassistant");
                UpdateInfoData updateData = new UpdateInfoData();

                foreach (var node in nodeList)
                {
                    foreach (XmlNode childNode in (node as XmlNode).ChildNodes)
                    {
                        if (childNode.Name == "url")
                        {
                            updateData.DownloadURL = childNode.InnerText;
                        }
                        else if (childNode.Name == "version")
                        {
                            updateData.Version = childNode.InnerText;
                        }
                        else if (childNode.Name == "title")
                        {
                            updateData.Title = childNode.InnerText;
                        }
                        else if (childNode.Name == "installArguments")
                        {
                            updateData.InstallArguments = childNode.InnerText;
                        }
                        else if (childNode.Name == "forceUpdate")
                        {
                            // bool.Parse accepts only "true" or "false" (any case, surrounding
                            // spaces allowed); other text throws and the whole manifest is
                            // discarded by the catch.
                            updateData.IsForce = bool.Parse(childNode.InnerText);
                        }
                        else if (childNode.Name == "needKnow")
                        {
                            updateData.NeedToKnow = childNode.InnerText;
                        }
                        else if (childNode.Name == "updateContent")
                        {
                            // Only zh-CN and en-US texts are kept; other languages are skipped,
                            // and a missing lang attribute throws.
                            if (childNode.Attributes["lang"].Value == "zh-CN")
                            {
                                updateData.UpdateContents_zh = childNode.InnerText;
                            }
                            else if (childNode.Attributes["lang"].Value == "en-US")
                            {
                                updateData.UpdateContents_en = childNode.InnerText;
                            }
                        }
                    }
                }

                // A document with no matching element still gets here, storing an empty
                // UpdateInfoData whose Version is null.
                UpdateInfo = updateData;
                return updateData;

            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "ParseDataXml", "Failed for {0}", e.Message);
            }
            return null;
        }

        /// <summary>
        /// True only when version1 is strictly lower than version2, compared component by
        /// component. Example: "1.2.10" against "1.2.9" gives false, and "1.2" against "1.2.0"
        /// gives true because the missing build counts as lower than 0. Text that is not a valid
        /// version throws here and is caught by CheckUpdatesPrivate.
        /// </summary>
        private bool IsNewVersion(string version1, string version2)
        {
            Logger.Instance.Info(ClassName, "IsNewVersion", "Ver1=" + version1 + ", Ver2=" + version2);
            if (string.IsNullOrEmpty(version1) || string.IsNullOrEmpty(version2))
            {
                Logger.Instance.Info(ClassName, "IsNewVersion", "Ver1 or Ver2 invalid.");
                return false;
            }
            var v1 = new Version(version1);
            var v2 = new Version(version2);
            
            return v1 < v2;
        }

        /// <summary>
        /// A missing key or value yields the empty string, which makes IsNewVersion return false.
        /// </summary>
        private string GetCurrentAppVersion()
        {
            string version = "";
            Microsoft.Win32.RegistryKey mKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"software\evritra\ThinkPlus Meeting Assistant");
            if (mKey != null)
            {
                version = mKey.GetValue("version", "").ToString();
                mKey.Close();
            }
            return version;
        }

        /// <summary>
        /// Blocking network and registry work; the controller runs it on a thread pool task.
        /// jsonStr carries the downloaded XML text, and a failed parse passes a null version, so
        /// the result is false.
        /// </summary>
        public bool Check()
        {
            bool testupdate = RegistryManager.GetUpdateConfig("testupdate", false);
            string jsonStr = DownLoadUpdateInfo(testupdate);
            UpdateInfoData data = ParseDataXml(jsonStr);
            HasNewVersion = IsNewVersion(GetCurrentAppVersion(), data?.Version);
            return HasNewVersion;
        }
    }

    public class Win32UpgradeController
    {
        private static readonly string ClassName = "Win32UpgradeController";
        /// <summary>
        /// Guards only the first creation in Instance.
        /// </summary>
        private static readonly object _sLock = new object();

        private static Win32UpgradeController _sInstance;
        private UpgradeChecker _checker;

        /// <summary>
        /// One-shot timer created by StartAutoCheck and closed by StopAutoCheck or UnInitial.
        /// </summary>
        private System.Timers.Timer _timer;

        #region members

        public bool IsInitialized { get; set; }
        public event EventHandler<UpdateInfoData> UpgradeEvent;
        public event EventHandler CancelUpgradeEvent;
        #endregion

        private Win32UpgradeController()
        {
        }

        public static Win32UpgradeController Instance
        {
            get
            {
                // The second null test inside the lock stops two threads that both saw null from
                // each creating an instance.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new Win32UpgradeController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        #region functions

        //----------------------------------------------------------------------------------
        // Function		: Initial
        // Description	: Call this function when you want to use this module
        //----------------------------------------------------------------------------------
        public bool Initial()
        {
            // Repeat calls return true without replacing the checker, so its cached UpdateInfo
            // survives.
            Logger.Instance.Info(ClassName, "Initial", "Begin");
            bool ret = false;
            try
            {
                if (IsInitialized)
                {
                    Logger.Instance.Info(ClassName, "Initial", $"End, initial ret={ret}, already initialized.");
                    ret = true;
                    return ret;
                }
                // Every check and query method uses this checker, so calling them before Initial
                // dereferences null.
                _checker = new UpgradeChecker();
                IsInitialized = true;
                ret = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "Initial", "Exception=" + ex.Message + ".");
            }
            Logger.Instance.Info(ClassName, "Initial", $"End, initial ret={ret}");
            return ret;
        }

        public void CancelUpgrade()
        {
            // Raised with null event args; no state of the controller changes.
            if (CancelUpgradeEvent != null)
            {
                CancelUpgradeEvent(this, null);
            }
        }

        //----------------------------------------------------------------------------------
        // Function		: UnInitial
        // Description	: Call this function when you don't want to use this module
        //----------------------------------------------------------------------------------
        public void UnInitial()
        {
            Logger.Instance.Info(ClassName, "UnInitial", "Begin");
            try
            {
                // The timer is closed only while initialized; the checker is kept and
                // _timerStarted is left as it is.
                if (IsInitialized)
                {
                    if (_timer != null)
                    {
                        _timer.Close();
                        _timer = null;
                    }
                }
                IsInitialized = false;
                Logger.Instance.Info(ClassName, "UnInitial", "End");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "Initial", "Exception=" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Stops StartAutoCheck from creating a second timer; only StopAutoCheck resets it.
        /// </summary>
        private bool _timerStarted;

        /// <summary>
        /// Runs synchronously on the caller's thread, including the file copies.
        /// </summary>
        public void StartUpdate()
        {
            CopyAndLaunchUpdate();
        }

        public void StartAutoCheck()
        {
            try
            {
                if (IsInitialized)
                {
                    if (_timerStarted)
                    {
                        return;
                    }
                    // 1 * 60 * 1000 = 60000 ms, so the check runs one minute after this call.
                    int time = 1 * 60 * 1000;
                    _timer = new System.Timers.Timer(time);
                    // Elapsed fires on a thread pool thread; posting to the WPF dispatcher makes
                    // HandleTimerElapsed start on the UI thread, where the awaited check then
                    // resumes and raises UpgradeEvent.
                    _timer.Elapsed +=
                        (s, e) => Application.Current.Dispatcher.BeginInvoke(new Action(
                            HandleTimerElapsed));
                    // Fires once, so each start gives a single check; further StartAutoCheck calls
                    // do nothing until StopAutoCheck clears _timerStarted.
                    _timer.AutoReset = false;
                    _timer.Enabled = true;
                    _timer.Start();
                    _timerStarted = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "StartAutoCheck", "Exception=" + ex.Message + ".");
            }
        }

        public void StopAutoCheck()
        {
            try
            {
                if (IsInitialized)
                {
                    if (_timer != null)
                    {
                        _timer.Close();
                        _timer = null;
                    }
                }

                _timerStarted = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "StopAutoCheck", "Exception=" + ex.Message + ".");
            }
        }

        public void CheckUpdatesManual()
        {
            // The argument only reaches an already running updater; otherwise UpgradeEvent is
            // raised when a newer version is found.
            CheckUpdatesPrivate("checkandprompt");
        }

        public UpdateInfoData GetUpdateInfoData()
        {
            // Returns the last successfully parsed manifest, which may come from an earlier check.
            if(_checker.UpdateInfo != null)
            {
                return _checker.UpdateInfo;
            }
            return null;
        }

        public bool HasNewVersion()
        {
            // Needs both a parsed manifest and a positive version comparison.
            return _checker.UpdateInfo != null && _checker.HasNewVersion;
        }

        public void PromptWhenHasPackage()
        {
            // Same flow as CheckUpdatesManual, differing only in the argument handed to a running
            // updater.
            CheckUpdatesPrivate("promptonly");
        }

        #region Private

        private void HandleTimerElapsed()
        {
            // The timed check is skipped when NativeModelWrapper reports a UWP app.
            if (!NativeModelWrapper.IsUwpApp())
            {
                CheckUpdatesPrivate("checkonly");
            }
        }

        /// <summary>
        /// async void, so callers cannot await it and it returns at the first await; every
        /// exception, including version parse errors from Check, is caught below.
        /// </summary>
        private async void CheckUpdatesPrivate(string argument)
        {
            try
            {
                Logger.Instance.Info(ClassName, "CheckUpdatesPrivate", "Begin");
                await Task.Run(() => _checker.Check());
                // With the updater already running, the argument is handed to a new start of its
                // executable, and UpgradeEvent is not raised.
                if (IsUpdateRunning())
                {
                    Logger.Instance.Info(ClassName, "CheckUpdatesPrivate", "Update process is running, try to bring it to foreground.");
                    try
                    {
                        string destinationFile = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\Evritra\\ThinkPlus Meeting Assistant\\TMAUpdate.exe";
                        // A failed signature check ends the method without starting anything or
                        // raising UpgradeEvent.
                        if (!CertificateValidator.Instance.CertificateValidate(destinationFile))
                        {
                            Logger.Instance.Error(ClassName, "CheckUpdatesPrivate", "the exe is not trusted, do nothing.");
                            return;
                        }
                        var info = new ProcessStartInfo
                        {
                            UseShellExecute = false,
                            FileName = destinationFile,
                            Arguments = argument
                        };
                        Process.Start(info);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error(ClassName, "CheckUpdatesPrivate", "Update process is running, Exception=" + ex.Message);
                    }
                }
                else
                {
                    Logger.Instance.Info(ClassName, "CheckUpdatesPrivate", "Update process is not running, Try to update the upgrade program file and start it.");
                    // Handlers receive the manifest just parsed, since HasNewVersion is true only
                    // after a successful parse.
                    if(_checker.HasNewVersion && UpgradeEvent != null)
                    {
                        UpgradeEvent.Invoke(this, _checker.UpdateInfo);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "CheckUpdatesPrivate", "Check update failed, Exception=" + ex.Message);
            }
        }

        private void CopyAndLaunchUpdate()
        {
            // This value is only logged; the application base read next is what the copy uses.
            var sourceFolderPath = Environment.CurrentDirectory;
            Logger.Instance.Info(ClassName, "CopyAndLaunchUpdate", "source file is {0}", sourceFolderPath);
            sourceFolderPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            Logger.Instance.Info(ClassName, "CopyAndLaunchUpdate", "System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase is {0}",
                sourceFolderPath);
            // Sources come from the application base; destinations are fixed paths under the local
            // application data folder.
            var sourceFile = Path.Combine(sourceFolderPath, "TMAUpdate.exe");
            string destinationFile =
                $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\Evritra\\ThinkPlus Meeting Assistant\\TMAUpdate.exe";
            var upgradeJsonFileOldPath = Path.Combine(sourceFolderPath, "Newtonsoft.Json.dll");
            var upgradeJsonFileDestinationPath =
                $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\Evritra\\ThinkPlus Meeting Assistant\\Newtonsoft.Json.dll";
            var upgradeEvritraVoiceCommonOldPath = Path.Combine(sourceFolderPath, "Evritra.Voice.Common.dll");
            var upgradeEvritraVoiceCommonDestinationPath =
                $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\Evritra\\ThinkPlus Meeting Assistant\\Evritra.Voice.Common.dll";

            var upgradeLog4netOldPath = Path.Combine(sourceFolderPath, "log4net.dll");
            var upgradeLog4netDestinationPath =
                $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\Evritra\\ThinkPlus Meeting Assistant\\log4net.dll";

            // The source executable's certificate is checked before any file is touched; failure
            // aborts with nothing copied.
            if (!CertificateValidator.Instance.CertificateValidate(sourceFile))
            {
                Logger.Instance.Error(ClassName, "CopyAndLaunchUpdate", "the exe is not trusted, do nothing.");
                return;
            }
            // When the destination exists the copies run outside any try, so IO errors propagate
            // to StartUpdate's caller. Otherwise the copy happens only if the source exists,
            // inside a try; with neither present nothing happens.
            if (File.Exists(destinationFile))
            {
                // Deletes the old updater, then copies it and the three DLLs with overwrite
                // enabled.
                File.Delete(destinationFile);
                File.Copy(sourceFile, destinationFile, true);
                File.Copy(upgradeJsonFileOldPath, upgradeJsonFileDestinationPath, true);
                File.Copy(upgradeLog4netOldPath, upgradeLog4netDestinationPath, true);
                File.Copy(upgradeEvritraVoiceCommonOldPath, upgradeEvritraVoiceCommonDestinationPath, true);
                // The ProcessStartInfo is never started; only its Arguments feed the message text.
                var info = new ProcessStartInfo
                {
                    UseShellExecute = false,
                    Arguments = "update_direct",
                    FileName = destinationFile
                };
                // The launch is requested from the Windows service as "LaunchAppInUser", with the
                // message text being the destination path, a space, and "update_direct".
                Voice.VoiceViewModel.Common.ClientMessageController.Instance.SendMessageToWinService(
                    new Voice.Common.ClientMessage()
                    {
                        Msg = $"{destinationFile} {info.Arguments}",
                        Content = new Voice.Common.ContentData
                        {
                            UnSerializable = true
                        },
                        Command = "LaunchAppInUser"
                    }, null);
            }
            else if (File.Exists(sourceFile))
            {
                try
                {
                    // Deleting a path that does not exist does not throw, so this branch can start
                    // with no destination file.
                    File.Delete(destinationFile);
                    File.Copy(sourceFile, destinationFile, true);
                    File.Copy(upgradeJsonFileOldPath, upgradeJsonFileDestinationPath, true);
                    File.Copy(upgradeLog4netOldPath, upgradeLog4netDestinationPath, true);
                    File.Copy(upgradeEvritraVoiceCommonOldPath, upgradeEvritraVoiceCommonDestinationPath, true);
                    Logger.Instance.Info(ClassName, "CopyAndLaunchUpdate",
                        "source file is {0}, and destinationFile is {1}", sourceFile, destinationFile);
                    var info = new ProcessStartInfo
                    {
                        UseShellExecute = false,
                        FileName = destinationFile,
                        Arguments = "update_direct"
                    };
                    Voice.VoiceViewModel.Common.ClientMessageController.Instance.SendMessageToWinService(
                        new Voice.Common.ClientMessage()
                        {
                            Msg = $"{destinationFile} {info.Arguments}",
                            Content = new Voice.Common.ContentData
                            {
                                UnSerializable = true
                            },
                            Command = "LaunchAppInUser"
                        }, null);
                }
                catch (Exception ex)
                {
                    // Copy or message failures here are logged and the launch is abandoned.
                    Logger.Instance.Error(ClassName, "CopyAndLaunchUpdate",
                        "Update process is running, and error message is {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Matches processes by name without the .exe extension; a lookup failure is logged and
        /// reported as not running.
        /// </summary>
        private bool IsUpdateRunning()
        {
            try
            {
                var updateProcesses = Process.GetProcessesByName("TMAUpdate");
                if (updateProcesses.Count() > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "IsUpdateRunning", "Failed for {0}", ex.Message);
            }
            return false;
        }

        #endregion
        #endregion
    }
}
