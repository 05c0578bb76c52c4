/*
 * Wraps a native event-tracking library in a lazily created singleton that the application calls
 * to report usage events. The private constructor gathers the assembly version, a local cache
 * folder and a channel value from the registry, and initializes the native library once. It then
 * reads a registry setting that decides whether reporting is on. Each public event method builds a
 * list of name/value string pairs and passes it to one of six category helpers, which log and
 * forward the event only while IsEnable is true. SettingsExperience is the only public method that
 * changes IsEnable after construction.
 */
using Evritra.Voice.Common.Constants;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;

namespace Evritra.Voice.Common.LUDP
{
    public class LudpWapper
    {
        /// <summary>
        /// Lock object used only to serialize first creation of the singleton.
        /// </summary>
        private static object _slock = new object();
        private static LudpWapper _sInstance;
        private static readonly string ClassName = "LudpWapper";

        public static LudpWapper Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each running the
                // constructor and initializing the native library twice.
                if (_sInstance == null)
                {
                    lock (_slock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new LudpWapper();
                        }
                    }
                }
                return _sInstance;
            }
        }

        public string DevId
        {
            get
            {
                // Not cached: every read makes a fresh native call, including the one the
                // constructor makes for its log line.
                return NativeMethods.GetDeviceID();
            }
        }

        //app

        public void AppLaunchAuto()
        {
            // Events with no parameters all pass the same shared empty list rather than allocating
            // a new one per call.
            AppReport("LaunchAuto", mEmptyParamList);
        }

        public void AppLaunchManual()
        {
            AppReport("LaunchManual", mEmptyParamList);
        }

        public void AppExit()
        {
            AppReport("Exit", mEmptyParamList);
        }

        //meeting

        public void MeetingEnter()
        {
            MeetingReport("Enter", mEmptyParamList);
        }

        public void MeetingStartRecording(string device)
        {
            MeetingReport("StartRecording", new List<Tuple<string, string>>()
                {
                    Tuple.Create("device", device)
                });
        }

        public void MeetingEndRecording(TimeSpan duration)
        {
            // Duration is sent as total seconds formatted by double.ToString under the current
            // culture, so 1 minute 30.5 seconds becomes "90.5", or "90,5" under a comma-decimal
            // culture.
            MeetingReport("EndRecording", new List<Tuple<string, string>>()
                {
                    Tuple.Create("duration", duration.TotalSeconds.ToString())
                });
        }

        public void MeetingStartRealTimeTranscribing(string device, string language)
        {
            MeetingReport("StartRealTimeTranscribing", new List<Tuple<string, string>>()
                {
                    Tuple.Create("device", device),
                    Tuple.Create("language", language)
                });
        }

        public void MeetingEndTranscribing(TimeSpan duration)
        {
            MeetingReport("EndRealTimeTranscribing", new List<Tuple<string, string>>()
                {
                    Tuple.Create("duration", duration.TotalSeconds.ToString())
                });
        }

        public void MeetingStartOfflineTranscribing(string language)
        {
            MeetingReport("StartOfflineTranscribing", new List<Tuple<string, string>>()
                {
                    Tuple.Create("language", language)
                });
        }

        public void MeetingEndOfflineTranscribing(TimeSpan duration)
        {
            MeetingReport("EndOfflineTranscribing", new List<Tuple<string, string>>()
                {
                    Tuple.Create("duration", duration.TotalSeconds.ToString())
                });
        }

        public void MeetingStartTranslating(string device, string sourceLanguage, string targetLanguage)
        {
            MeetingReport("StartTranslating", new List<Tuple<string, string>>()
                {
                    Tuple.Create("device", device),
                    Tuple.Create("sourceLanguage", sourceLanguage),
                    Tuple.Create("targetLanguage", targetLanguage)
                });
        }

        public void MeetingEndTranslating(TimeSpan duration)
        {
            MeetingReport("EndTranslating", new List<Tuple<string, string>>()
                {
                    Tuple.Create("duration", duration.TotalSeconds.ToString())
                });
        }

        //Records

        public void RecordsEnter()
        {
            RecordsReport("Enter", mEmptyParamList);
        }

        public void RecordsPlaybackRecording()
        {
            RecordsReport("PlaybackRecording", mEmptyParamList);
        }

        public void RecordsPlaybackTranscription()
        {
            RecordsReport("PlaybackTranscription", mEmptyParamList);
        }

        public void RecordsPlaybackTranslation()
        {
            RecordsReport("PlaybackTranslation", mEmptyParamList);
        }

        public void RecordsStartSync()
        {
            RecordsReport("StartSync", mEmptyParamList);
        }

        public void RecordsEndSync()
        {
            RecordsReport("EndSync", mEmptyParamList);
        }

        //Device

        public void DeviceConnected(string device)
        {
            DeviceReport("Connected", new List<Tuple<string, string>>()
                {
                    Tuple.Create("device", device)
                });
        }

        public void DeviceEnter()
        {
            DeviceReport("Enter", mEmptyParamList);
        }

        //Settings

        public void SettingsEnter()
        {
            SettingsReport("Enter", mEmptyParamList);
        }

        public void SettingsChangePath()
        {
            SettingsReport("ChangePath", mEmptyParamList);
        }

        public void SettingsAutoMiniWindow(bool isEnbale)
        {
            // bool.ToString yields "True" or "False", which is the value sent under the "enable"
            // key.
            SettingsReport("AutoMiniWindow", new List<Tuple<string, string>>()
                {
                    Tuple.Create("enable", isEnbale.ToString())
                });
        }

        public void SettingsCloudSync(bool isEnbale)
        {
            SettingsReport("CloudSync", new List<Tuple<string, string>>()
                {
                    Tuple.Create("enable", isEnbale.ToString())
                });
        }

        public void SettingsExperience(bool isEnbale)
        {
            // The flag is set before reporting, so the event uses the new value: turning
            // experience off sets IsEnable to false and the "Experience False" event is then
            // dropped by SettingsReport, while turning it on sends "Experience True".
            IsEnable = isEnbale;
            SettingsReport("Experience", new List<Tuple<string, string>>()
                {
                    Tuple.Create("enable", isEnbale.ToString())
                });
        }

        public void SettingsAutoStart(bool isEnbale)
        {
            SettingsReport("AutoStart", new List<Tuple<string, string>>()
                {
                    Tuple.Create("enable", isEnbale.ToString())
                });
        }

        //Account

        public void AccountChangePath()
        {
            AccountReport("Anonymous", mEmptyParamList);
        }

        public void AccountLogin()
        {
            AccountReport("Logon", mEmptyParamList);
        }

        public void AccountLogout()
        {
            AccountReport("Logout", mEmptyParamList);
        }

        public void AccountPopup()
        {
            AccountReport("Popup", mEmptyParamList);
        }

        public void AccountUserInfo()
        {
            AccountReport("UserInfo", mEmptyParamList);
        }

        /// <summary>
        /// One readonly instance shared by every parameterless event, so the same list object
        /// reaches the native call each time.
        /// </summary>
        private readonly List<Tuple<string, string>> mEmptyParamList = new List<Tuple<string, string>>();

        /// <summary>
        /// Gate checked by every category helper; it is set by the constructor from the registry
        /// and afterwards only by SettingsExperience, with no locking around reads or writes.
        /// </summary>
        private bool IsEnable
        {
            get;
            set;
        }

        private LudpWapper()
        {
            //install params
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // Base folder under the user's local application data; the native cache folder is this
            // path plus "ludp\".
            string localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Evritra\ThinkPlus Meeting Assistant\");

            //product info
            string channel = string.Empty;
            // Any registry failure is swallowed, so the channel stays empty and initialization
            // still proceeds.
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\ThinkPlus Meeting Assistant", false);
                if (key != null)
                {
                    // The key is opened read-only; the "as string" cast gives null if the value
                    // exists but is not a string, so Channel may be null rather than empty.
                    channel = key.GetValue("ProductChannel", string.Empty) as string;
                    key.Close();
                }
            }
            catch { }

            // AppVersionCode packs the version as Major*10000 + Minor*100 + Build, so version
            // 2.3.15 gives 20000 + 300 + 15 = 20315; this ordering holds only while Minor and
            // Build stay below 100.
            LUDP_CONFIG ludpConfig = new LUDP_CONFIG()
            {
                AppToken = "YOUR_APP_TOKEN",
                AppVersionName = version.ToString(),
                AppVersionCode = (uint) (version.Major * 10000 + version.Minor * 100 +version.Build),
                CacheDir = localPath+ @"ludp\",
                Channel = channel,
                ProxyServer = string.Empty,
                CustomProxy = false,
                LogLevel = 3,
                CacheMaxSize = 0
            };

            // A nonzero return is treated as failure: it is logged, but construction continues and
            // later events are still passed to the native library.
            if (0!= NativeMethods.Initialize2(IntPtr.Zero, ludpConfig))
            {
               Logger.Instance.Error(ClassName, "LudpWapper", "NativeMethods.Initialize2 failed");
            }

            // Reading DevId here makes one more native call, after Initialize2 has run.
            Logger.Instance.Info(ClassName, "LudpWapper", "Init, deviceID: " + DevId);
            Logger.Instance.Info(ClassName, "LudpWapper", "Init, Version: " + ludpConfig.AppVersionName);

            // Reporting is enabled only when the setting is exactly "1"; a null, empty or any
            // other value leaves it disabled.
            string ueplan = RegistryManager.GetUEPlan();
            if (!string.IsNullOrEmpty(ueplan) && ueplan.Equals("1"))
            {
                IsEnable = true;
            }
            else
            {
                IsEnable = false;
            }
            Logger.Instance.Info(ClassName, "LudpWapper", string.Format("Init, IsEnable {0}", IsEnable));
        }

        /// <summary>
        /// Calls Finish(true) when the object is finalized; because the static field keeps the
        /// singleton referenced, this cannot happen while that reference remains.
        /// </summary>
        ~LudpWapper()
        {
            NativeMethods.Finish(true);
        }


        /// <summary>
        /// Each category helper follows the same pattern: it does nothing while IsEnable is false,
        /// otherwise it logs the action and passes its own category name, the action, an empty
        /// string, the count 1 and the parameter list to TrackEvent.
        /// </summary>
        private void AppReport(string action, List<Tuple<string, string>> listParams)
        {
            if (IsEnable)
            {
                Logger.Instance.Info(ClassName, "AppReport", "action:" + action);
                NativeMethods.TrackEvent("App", action, string.Empty, 1, listParams);
            }
        }

        /// <summary>
        /// Meeting events carry device, language and duration pairs built by the public Meeting
        /// methods above.
        /// </summary>
        private void MeetingReport(string action, List<Tuple<string, string>> listParams)
        {
            if (IsEnable)
            {
                Logger.Instance.Info(ClassName, "MeetingReport", "action:" + action);
                NativeMethods.TrackEvent("Meeting", action, string.Empty, 1, listParams);
            }
        }

        /// <summary>
        /// Records events are all sent with the shared empty list.
        /// </summary>
        private void RecordsReport(string action, List<Tuple<string, string>> listParams)
        {
            if (IsEnable)
            {
                Logger.Instance.Info(ClassName, "RecordsReport", "action:" + action);
                NativeMethods.TrackEvent("Records", action, string.Empty, 1, listParams);
            }
        }

        /// <summary>
        /// Device events use the "Device" category; only Connected adds a "device" pair.
        /// </summary>
        private void DeviceReport(string action, List<Tuple<string, string>> listParams)
        {
            if (IsEnable)
            {
                Logger.Instance.Info(ClassName, "DeviceReport", "action:" + action);
                NativeMethods.TrackEvent("Device", action, string.Empty, 1, listParams);
            }
        }

        /// <summary>
        /// Settings events carry a single "enable" pair, except Enter and ChangePath, which send no
        /// pairs.
        /// </summary>
        private void SettingsReport(string action, List<Tuple<string, string>> listParams)
        {
            if (IsEnable)
            {
                Logger.Instance.Info(ClassName, "SettingsReport", "action:" + action);
                NativeMethods.TrackEvent("Settings", action, string.Empty, 1, listParams);
            }
        }

        /// <summary>
        /// Account events are all parameterless; the action string, not the public method name, is
        /// what reaches TrackEvent.
        /// </summary>
        private void AccountReport(string action, List<Tuple<string, string>> listParams)
        {
            if (IsEnable)
            {
                Logger.Instance.Info(ClassName, "AccountReport", "action:" + action);
                NativeMethods.TrackEvent("Account", action, string.Empty, 1, listParams);
            }
        }
    }
}
