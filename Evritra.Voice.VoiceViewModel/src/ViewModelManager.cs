/*
 * Acts as a single shared hub that connects the voice client's services and turns their callbacks
 * into requests for views. Initial subscribes to identity, speech-service, system-property, audio
 * and meeting-device sources, reads the microphone state, starts the voice engine on a worker
 * thread and then acts on the start-up argument. This class never opens views itself: it raises
 * ChangeViewEvent, CloseViewEvent, ShowMessageDialogEvent or MainWindowEvent, and their
 * subscribers do the work. Microphone state and VSI availability feed SyncNotifyIcon, which picks
 * the notify icon. CreateViewModelInstances must run before the engine starts and before any
 * handler that uses the view model fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels.UI;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.SystemController;
using Evritra.Voice.VoiceEngine;
using Evritra.Voice.VoiceEngine.Device;
using Evritra.Voice.VoiceSpeechService;
using Evritra.Voice.VoiceViewModel.Common;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.ViewModel;
using Evritra.Voice.VoiceViewModel.ViewModel.Meeting;
using Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords;
using Evritra.Voice.VoiceViewModel.ViewModel.Setting;
using Evritra.Voice.VoiceViewModel.ViewModel.TranscribeMain;

namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// Manages the VSI view models.
    /// </summary>
    public class ViewModelManager
    {
        /// <summary>
        /// Lock object for the double-checked creation in Instance. It is static so every caller
        /// locks the same object.
        /// </summary>
        private static readonly object _sLock = new object();
        /// <summary>
        /// Stays null until the first read of Instance, which fills it and keeps it for the rest of
        /// the process.
        /// </summary>
        private static ViewModelManager _instance;

        private static readonly string ClassName = "ViewModelManager";
        /// <summary>
        /// Lowest version the config entry setting/enable must parse to for Initial's check to
        /// pass. For example "2.0.49" and "2.1" pass, because 2.1 compares greater on the minor
        /// part, while "2.0.48" fails.
        /// </summary>
        public static Version OOBE_NEED_VERSION = new Version(2, 0, 49);

        /// <summary>
        /// Windows WM_POWERBROADCAST event codes that OnPowerEvent matches against its eventType
        /// argument.
        /// </summary>
        private const int PBT_APMSUSPEND = 0x0004;
        private const int PBT_APMSTANDBY = 0x0005;
        private const int PBT_APMRESUMESUSPEND = 0x0007;
        private const int PBT_POWERSETTINGCHANGE = 0x8013;

        /// <summary>
        /// Public view model slots filled by CreateViewModelInstances. All seven stay null until it
        /// runs, and InitialVSIEngine, UpdateSoundDeviceList, SyncUpdatePackagePrompt and the
        /// meeting-device handler dereference some of them.
        /// </summary>
        public SettingViewModel SettingViewModelInstance;
        public MeetingAssistantViewModel MeetingAssistantViewModelInstance;
        public MainEnterViewModel MainEnterViewModelInstance;
        public RecorderViewModel RecorderViewModelInstance;
        public TranscribeMainViewModel TranslateViewModelInstance;
        public HistoryEditViewModel TranslatePalyBackViewModelInstance;
        public RecordsViewModel RecordsViewModelInstance;

        #region "OOBE Settings"

        /// <summary>
        /// Holds the comma-separated list of tick counts at which the OOBE reminder is shown. It is
        /// read from and written back to the setting section of the client config.
        /// </summary>
        private string OOBE_IntervalCheck = string.Empty;
        /// <summary>
        /// Interval of the OOBE timer in milliseconds. Zero means not yet configured;
        /// WriteAndReadOOBEConf replaces it with the default.
        /// </summary>
        private int OOBE_TimeValue;
        /// <summary>
        /// Number of OOBE timer ticks counted so far. It is persisted after every tick, so the
        /// count carries over between runs.
        /// </summary>
        private int OOBE_CurrentTime;
        /// <summary>
        /// Current one-shot OOBE timer. The Elapsed handler clears it once a reminder has been
        /// shown.
        /// </summary>
        private Timer _OOBEStartTimer;
        #endregion

        public VoiceServiceProperty VoiceServiceProperty = new VoiceServiceProperty();


        /// <summary>
        /// List of five executable names, filled in by the constructor.
        /// </summary>
        private List<string> _alertApps;

        /// <summary>
        /// Starts true. Initial overwrites it with the real device state before anything reads it.
        /// </summary>
        private bool _isMicrophoneOn = true;
        private bool _isAMMEnabled;
        private bool _isVSIAvailable;
        private bool _hasNewUpdatePackage;
        /// <summary>
        /// Used by ParseCommandLineArg so that two argument strings are handled one after the
        /// other, never overlapping.
        /// </summary>
        private readonly object _commandLine_Mutex = new object();

        /// <summary>
        /// Delegate hooks through which this class asks a subscriber to open or close a view, show
        /// a dialog or confirm an exit. Most call sites treat a missing subscriber as nothing to
        /// do.
        /// </summary>
        public Action<ChangeViewEventArgs> ChangeViewEvent;
        public Action<CloseViewEventArgs> CloseViewEvent;
        public Func<ChangeViewEventArgs, bool?> ShowMessageDialogEvent;
        public Func<Task<bool>> CheckFeaturesBeforeExitEvent;
        /// <summary>
        /// Carries notify-icon, OOBE, update, folder and exit requests. MainWindowEventType tells
        /// the subscriber which one it is, and Args holds the payload where one is needed.
        /// </summary>
        public event EventHandler<MainWindowEventArgs> MainWindowEvent;
        public Action<HintRowItem> WindowHintEvent;
        /// <summary>
        /// MicrophoneStatusChanged fires from IsMicrophoneOn, but only while VSI is available.
        /// VSIStatusChangedEvent fires after each auth-token check.
        /// </summary>
        public Action<bool> MicrophoneStatusChanged;
        public Action<bool> VSIStatusChangedEvent;


        /// <summary>
        /// Private constructor, so Instance is the only way to get an object. It fills the alert
        /// list with fixed executable names.
        /// </summary>
        private ViewModelManager()
        {
            _alertApps = new List<string>();
            _alertApps.Add("Teams.exe");
            _alertApps.Add("Zoom.exe");
            _alertApps.Add("wemeetapp.exe");
            _alertApps.Add("DingTalk.exe");
            _alertApps.Add("tblive.exe");
        }

        /// <summary>
        /// Gets the instance of the <see cref="ViewModelManager" />.
        /// </summary>
        /// <value>
        /// The instance of the <see cref="ViewModelManager" />.
        /// </value>
        public static ViewModelManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the object exists,
                // and the inner test stops two threads that both passed the outer test from
                // creating two objects.
                if (_instance is null)
                {
                    lock (_sLock)
                    {
                        if (_instance is null)
                        {
                            _instance = new ViewModelManager();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        public static bool S_IsChinaEndPoint
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether AMM is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if AMM is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsAMMEnabled
        {
            get => _isAMMEnabled;
            private set => _isAMMEnabled = value;
        }

        public string ProductLanguage { get; private set; }

        public string ServerType
        {
            // Read straight through from HttpRequestAgent on every access. Nothing is cached here.
            get => HttpRequestAgent.ServerType;
        }

        public bool GetBalanceFailed { get; private set; }

        public bool IsInitialized { get; private set; }

        public bool IsVSIAvailable
        {
            get { return _isVSIAvailable; }
            // Every assignment, even of an unchanged value, recomputes the notify icon from the
            // new value and the current microphone state.
            set
            {
                _isVSIAvailable = value;
                SyncNotifyIcon(_isVSIAvailable, IsMicrophoneOn, this.HasNewUpdatePackage);
            }
        }
        public bool IsMicrophoneOn
        {
            get { return _isMicrophoneOn; }
            // Consumers are told about the new microphone state only while VSI is available. The
            // icon is refreshed either way, so a mute while VSI is unavailable still leaves the
            // icon consistent.
            private set
            {
                _isMicrophoneOn = value;

                if (this.IsVSIAvailable)
                {
                    // Both branches forward the value unchanged: true is raised as true and false
                    // as false.
                    if (value)
                    {
                        this.MicrophoneStatusChanged?.Invoke(true);
                    }
                    else
                    {
                        this.MicrophoneStatusChanged?.Invoke(false);
                    }
                }

                SyncNotifyIcon(this.IsVSIAvailable, _isMicrophoneOn, HasNewUpdatePackage);
            }
        }

        /// <summary>
        /// Plain storage. Unlike IsVSIAvailable and IsMicrophoneOn, setting it does not refresh the
        /// icon; SyncUpdatePackagePrompt notifies the main window separately.
        /// </summary>
        public bool HasNewUpdatePackage
        {
            get { return _hasNewUpdatePackage; }
            set { _hasNewUpdatePackage = value; }
        }

        /// <summary>
        /// Feature flags. They stay false until the worker task in InitialVSIEngine sets all six to
        /// true.
        /// </summary>
        public bool TranslatorEnabled { get; private set; }

        public bool TransferEnabled { get; private set; }

        public bool TranscribeEditEnabled { get; private set; }

        public bool VoiceToTextEnabled { get; private set; }

        public bool TranslatingEnabled { get; private set; }

        public bool AiSubtitleEnabled { get; private set; }

        #region Global private method

        /// <summary>
        /// Creates a new set of view model objects each time it is called, replacing any earlier
        /// set. It must run before InitialVSIEngine, whose worker task calls
        /// SettingViewModelInstance.
        /// </summary>
        public void CreateViewModelInstances()
        {
            Logger.Instance.Info(ClassName, "CreateViewModelInstances", "Begin");

            SettingViewModelInstance = new SettingViewModel();
            MeetingAssistantViewModelInstance = new MeetingAssistantViewModel();
            TranslateViewModelInstance = new TranscribeMainViewModel();
            MainEnterViewModelInstance = new MainEnterViewModel();
            RecorderViewModelInstance = new RecorderViewModel();
            TranslatePalyBackViewModelInstance = new HistoryEditViewModel();
            RecordsViewModelInstance = new RecordsViewModel();

            Logger.Instance.Info(ClassName, "CreateViewModelInstances", "End");
        }


        /// <summary>
        /// Initializes the view model manager.
        /// </summary>
        public void Initial(string args = null)
        {
            Logger.Instance.Info(ClassName, MethodBase.GetCurrentMethod().Name, "Begin");

            // Makes repeated calls harmless. UnInitial clears the flag, so a later call runs the
            // whole sequence again.
            if (IsInitialized)
            {
                Logger.Instance.Info(ClassName, "Initial", "Has been initialized!");
                return;
            }


            // Identity changes are routed to OnEvritraIDSwitched, which forwards login or logout
            // to the engine and reloads history.
            EvritraIDManager.Instance.Initial();
            EvritraIDManager.Instance.SubscribeCallbackEvent(OnEvritraIDSwitched);

            // Detaching before attaching keeps a single subscription even if Initial runs again
            // after UnInitial. Without it, each message would be forwarded to the engine twice.
            SpeechServiceManager.Instance.SendMessageToServiceEvent -= Instance_SendMessageToServiceEvent;
            SpeechServiceManager.Instance.SendMessageToServiceEvent += Instance_SendMessageToServiceEvent;
            SpeechServiceManager.Instance.Initial();

            // The same detach-then-attach pattern for the microphone-value and audio-session
            // events, which UnInitial also detaches.
            SystemPropertyChangedRiser.SystemPropertyChangedEvent -= OnSystemValueChanged;
            SystemPropertyChangedRiser.SystemPropertyChangedEvent += OnSystemValueChanged;

            SystemPropertyChangedRiser.AudioSessionCreated -= OnAudioSessionCreated;
            SystemPropertyChangedRiser.AudioSessionCreated += OnAudioSessionCreated;


            // The notifier is started only after the handlers above are attached, so early
            // property changes are not lost.
            SystemPropertyChangedNotifierManager.Instance.Initial();
            SystemPropertyChangedNotifierManager.Instance.RegisterAudio();

            //sets the current status
            IsMicrophoneOn = DesktopSettings.AudioDevices.GetMicrophoneOn();

            //force to AMM mode
            string enable = ClientConfigManager.Instance.Read("setting", "enable");
            // Parses the stored value as a version and turns AMM on only when it is at least
            // OOBE_NEED_VERSION. A missing or non-version value leaves the flag unchanged here.
            if (!string.IsNullOrEmpty(enable) && Version.TryParse(enable, out Version result) && result >= OOBE_NEED_VERSION)
            {
                IsAMMEnabled = true;
            }
            // After this line IsAMMEnabled is true whatever the config entry holds, and the
            // product language is fixed to zh-CN before the engine reads it.
            IsAMMEnabled = true;
            ProductLanguage = "zh-CN";
            ShowNotifyIcon();

            // Detach-then-attach, as above, so a repeated Initial keeps one subscription to the
            // meeting-device key events.
            MeetingDeviceController.Instance.HidEvent -= Instance_MeetingDeviceEvent;

            MeetingDeviceController.Instance.HidEvent += Instance_MeetingDeviceEvent;

            // 暂时打开，解决不会立刻选中当前声道的问题
            MeetingDeviceController.Instance.Initial();

            // With AMM on, the engine starts first and only then is the start-up argument handled.
            // Handlers that wait for VSI status therefore subscribe before the engine can report
            // it.
            if (IsAMMEnabled)
            {
                InitialVSIEngine("Initial");

                ParseCommandLineArg(args);
            }
            else
            {
                // With AMM off, either the OOBE window is shown or the reminder config is loaded
                // and the one-shot reminder timer is started.
                bool showOOBE = this.CheckShowOOBEOrNot(IsAMMEnabled, args);
                Logger.Instance.Info(ClassName, "Initial", string.Format("showOOBE={0}.", showOOBE));

                if (showOOBE)
                {
                    ShowOOBEWindow();
                }
                else
                {
                    Logger.Instance.Info(ClassName, "Initial", "Begin WriteAndReadOOBEConf and StartOOBETimer");
                    this.WriteAndReadOOBEConf();
                    this.StartOOBETimer();
                    Logger.Instance.Info(ClassName, "Initial", "End WriteAndReadOOBEConf and StartOOBETimer");
                }
            }

            // Set only after every step above has returned. An exception part-way through leaves
            // it false, so Initial can be tried again.
            IsInitialized = true;
            Logger.Instance.Info(ClassName, MethodBase.GetCurrentMethod().Name, "End");
        }

        /// <summary>
        /// Loads the three OOBE reminder values and fills in defaults for any that are missing. It
        /// does nothing while AMM is enabled.
        /// </summary>
        private void WriteAndReadOOBEConf()
        {
            Logger.Instance.Info(ClassName, "WriteAndReadOOBEConf", "Begin WriteAndReadOOBEConf");
            if (IsAMMEnabled == false)
            {
                try
                {
                    this.OOBE_IntervalCheck = ClientConfigManager.Instance.Read("setting", "IntervalCheck");
                    string timeValue = ClientConfigManager.Instance.Read("setting", "TimeValue");
                    // int.Parse throws on a value that is not a number. The catch below then
                    // resets all three fields, so the defaults are written back.
                    this.OOBE_TimeValue = string.IsNullOrEmpty(timeValue) ? 0 : int.Parse(timeValue);
                    string currentTime = ClientConfigManager.Instance.Read("setting", "CurrentTime");
                    this.OOBE_CurrentTime = string.IsNullOrEmpty(currentTime) ? 0 : int.Parse(currentTime);
                    Logger.Instance.Info(ClassName, "WriteAndReadOOBEConf", string.Format("Read config file,get OOBE_IntervalCheck={0},OOBE_TimeValue={1},OOBE_CurrentTime={2}.", this.OOBE_IntervalCheck, this.OOBE_TimeValue, this.OOBE_CurrentTime));
                }
                catch (Exception ex)
                {
                    this.OOBE_IntervalCheck = null;
                    this.OOBE_TimeValue = 0;
                    this.OOBE_CurrentTime = 0;
                    Logger.Instance.Error(ClassName, "WriteAndReadOOBEConf", string.Format("Read config file,get exception={0},set OOBE_IntervalCheck={1},OOBE_TimeValue={2},OOBE_CurrentTime={3}.", ex.Message, this.OOBE_IntervalCheck, this.OOBE_TimeValue, this.OOBE_CurrentTime));
                }

                // A null list becomes the default of 2, 4, 7, 14 and 30 ticks, and the default is
                // also saved to the config.
                if (this.OOBE_IntervalCheck == null)
                {
                    ClientConfigManager.Instance.Write("setting", "IntervalCheck", "2,4,7,14,30");
                    this.OOBE_IntervalCheck = "2,4,7,14,30";
                }
                if (this.OOBE_TimeValue == 0)
                {
                    // The default interval is 3600000 ms, which is one hour per tick.
                    ClientConfigManager.Instance.Write("setting", "TimeValue", 3600000.ToString());
                    this.OOBE_TimeValue = 3600000;
                }
                // Rewrites zero as zero, so a missing CurrentTime entry is created in the config.
                if (this.OOBE_CurrentTime == 0)
                {
                    ClientConfigManager.Instance.Write("setting", "CurrentTime", 0.ToString());
                    this.OOBE_CurrentTime = 0;
                }
                Logger.Instance.Error(ClassName, "WriteAndReadOOBEConf", string.Format("After checking null,OOBE_IntervalCheck={0},OOBE_TimeValue={1},OOBE_CurrentTime={2}.", this.OOBE_IntervalCheck, this.OOBE_TimeValue, this.OOBE_CurrentTime));
            }
            Logger.Instance.Info(ClassName, "WriteAndReadOOBEConf", "End WriteAndReadOOBEConf");
        }

        /// <summary>
        /// Starts a timer that counts one more reminder tick when it elapses and shows the OOBE
        /// prompt when the new count is in the interval list. Any exception is only logged.
        /// </summary>
        private void StartOOBETimer()
        {
            try
            {
                Logger.Instance.Info(ClassName, "StartOOBETimer", "Begin StartOOBETimer");
                // Falls back to 10 seconds if the interval is still zero, which happens when
                // WriteAndReadOOBEConf returned without setting it because AMM was enabled.
                int interval = this.OOBE_TimeValue == 0 ? 10000 : this.OOBE_TimeValue;
                this._OOBEStartTimer = new Timer(interval);
                // Runs on a System.Timers thread-pool thread, not the UI thread, so
                // ShowMessageDialogEvent is invoked off the dispatcher.
                this._OOBEStartTimer.Elapsed += (s, e) => {
                    this.OOBE_CurrentTime++;
                    ClientConfigManager.Instance.Write("setting", "CurrentTime", this.OOBE_CurrentTime.ToString());
                    // Matches the count as text against the list. With the default list, a stored
                    // count of 1 becomes 2 and the prompt is shown; a count of 2 becomes 3 and
                    // nothing is shown.
                    if (this.OOBE_IntervalCheck.Split(',').Contains(this.OOBE_CurrentTime.ToString()) == true)
                    {
                        if (this.ShowMessageDialogEvent != null)
                        {
                            this.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs()
                            {
                                ToView = ViewType.OpenOOBEConfirm,
                                Data = "OpenOOBEConfirm",
                                Title = StringResources.ContextMenu_Title,
                                MainMessage = StringResources.Dialog_CompleteOOBE_Confirm_Msg,
                                YesBtn_Text = StringResources.CompleteOOBE_ConfirmWindow_OK,
                                NoBtn_Text = StringResources.CompleteOOBE_ConfirmWindow_Cancel
                            });
                        }
                        // Drops the reference after a prompt. A count that is not in the list
                        // leaves the reference in place.
                        this._OOBEStartTimer = null;
                        Logger.Instance.Info(ClassName, "StartOOBETimer", "set timer _OOBEStartTimer null.");
                    }
                };
                // With AutoReset false the timer fires once, so each StartOOBETimer call adds at
                // most one tick.
                this._OOBEStartTimer.AutoReset = false;
                this._OOBEStartTimer.Enabled = true;
                this._OOBEStartTimer.Start();
                Logger.Instance.Info(ClassName, "StartOOBETimer", "End StartOOBETimer");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "StartOOBETimer", "Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it: the Begin log and StopTranslation start at once,
        /// and the remaining steps run when that task finishes.
        /// </summary>
        public async void UnInitial()
        {
            Logger.Instance.Info(ClassName, "UnInitial", "Begin");

            // Translation is stopped before the message handler is detached, so messages produced
            // while stopping still reach the engine.
            await SpeechServiceManager.Instance.StopTranslation();

            SpeechServiceManager.Instance.SendMessageToServiceEvent -= Instance_SendMessageToServiceEvent;
            SpeechServiceManager.Instance.UnInitial();

            VoiceEngineController.Instance.EngineEvent -= Instance_EngineEvent;
            VoiceEngineController.Instance.Unintial();

            //unregister audio event
            SystemPropertyChangedRiser.SystemPropertyChangedEvent -= OnSystemValueChanged;
            SystemPropertyChangedRiser.AudioSessionCreated -= OnAudioSessionCreated;
            //unregister
            SystemPropertyChangedNotifierManager.Instance.UnInitial();
            // Lets a later Initial run the full sequence again.
            IsInitialized = false;
            Logger.Instance.Info(ClassName, "UnInitial", "End");
        }



        public void ActivateSubtitle()
        {
            try
            {
                Logger.Instance.Info(ClassName, "ActivateSubtitle", "Begin");

                // Without AMM the request is turned into the OOBE window, and the subtitle view is
                // not requested.
                if (!IsAMMEnabled)
                {
                    ShowOOBEWindow();
                    return;
                }

                // Errors raised by the subscriber are caught and logged, so opening a subtitle
                // never throws to the caller.
                if (ChangeViewEvent is not null)
                {
                    ChangeViewEventArgs args = new ChangeViewEventArgs()
                    {
                        ToView = ViewType.Subtitle,
                    };
                    ChangeViewEvent(args);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ActivateSubtitle", "Failed for {0}", ex.Message);
            }
        }

        public void DeactivateSubtitle()
        {
            try
            {
                Logger.Instance.Info(ClassName, "DeactivateSubtitle", "Begin");

                if (!IsAMMEnabled)
                {
                    ShowOOBEWindow();
                    return;
                }

                if (CloseViewEvent is not null)
                {
                    CloseViewEventArgs args = new CloseViewEventArgs()
                    {
                        CloseView = ViewType.Subtitle,
                    };
                    CloseViewEvent(args);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "DeactivateSubtitle", "Failed for {0}", ex.Message);
            }
        }

        public void ActivateTranscribeMain(ViewType viewType, bool isStart = false, bool isTranslation = true, object obj = null)
        {
            if (!IsAMMEnabled)
            {
                ShowOOBEWindow();
                return;
            }

            // Maps the request to one of three views. AiSubtitle and TranscribeMain pass through,
            // and any other type, for example Subtitle, becomes Transcribe.
            ViewType toViewType = viewType == ViewType.AiSubtitle ? ViewType.AiSubtitle : (viewType == ViewType.TranscribeMain ? ViewType.TranscribeMain : ViewType.Transcribe);
            ChangeViewEvent?.Invoke(new ChangeViewEventArgs
            {
                ToView = toViewType,
                IsStartTranslating = isStart,
                IsTranslation = isTranslation,
                Data = obj
            });
        }

        /// <summary>
        /// Unlike ActivateTranscribeMain, it has no AMM check and no mapping: the view type is
        /// passed on as given.
        /// </summary>
        public void ActivateMeetingAssistantMain(ViewType viewType, bool isStart = false, bool isTranslation = true, object obj = null)
        {
            ChangeViewEvent?.Invoke(new ChangeViewEventArgs
            {
                ToView = viewType,
                IsStartTranslating = isStart,
                IsTranslation = isTranslation,
                Data = obj
            });
        }

        public void ActivateSubtitleDirectly(bool isStart = false)
        {
            if (!IsAMMEnabled)
            {
                ShowOOBEWindow();
                return;
            }

            // Always requests the subtitle view with IsTranslation false. Only isStart is up to
            // the caller.
            ViewType viewType = ViewType.SubtitleDirectly;
            ChangeViewEvent?.Invoke(new ChangeViewEventArgs
            {
                ToView = viewType,
                IsStartTranslating = isStart,
                IsTranslation = false,
            });
        }

        /// <summary>
        /// Asks for the settings view on the screen. fromView and subView let the subscriber open
        /// the right page and return to the origin.
        /// </summary>
        public void ActivateSetting(ViewType fromView, ViewType subView)
        {
            ChangeViewEvent?.Invoke(new ChangeViewEventArgs
            {
                FromView = fromView,
                ToView = ViewType.SettingView,
                SettingSubView = subView,
                Placement = EM_Placement.Screen
            });
        }

        public void DeactivateSetting()
        {
            CloseViewEvent?.Invoke(new CloseViewEventArgs
            {
                CloseView = ViewType.SettingView
            });
        }

        public void ShowNotifyIcon()
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.ShowNotifyIcon });
        }

        public void ChangeNotifyIcon(VSIStatusType iconType)
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.ChangeNotifyIcon, Args = iconType });
        }

        public void ChangeNotifyIconText_LeftBtn(string text)
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.ChangeNotifyIconTextLeftBtn, Args = text });
        }

        public void ChangeNotifyIconText_RightBtn(string text)
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.ChangeNotifyIconTextRightBtn, Args = text });
        }

        public void ShowNotifyIconContextMenu()
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.ShowNotifyIconContextMenu });
        }

        public void ChangeNotifyIconContextMenu()
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.ChangeNotifyIconContentxMenu });
        }

        public void ShowOOBEWindow()
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.ShowOOBE });
        }

        public void ShowSavedFileDirectory()
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.ShowSavedFileDirectory });
        }

        /// <summary>
        /// Open OOBE UI in setting
        /// </summary>
        public void ShowOOBEWindowFromSettings()
        {
            // Refreshes the log level, then prepares the native model's app data before asking for
            // the OOBE window.
            Logger.Instance.RefreshLogLevel();
            // The folder sits under the user's local application data, in a fixed vendor and
            // product subfolder.
            string appDataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Evritra\WellaRel Meeting Assistant\");
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            // Passes the entry assembly version as major.minor.build, for example 2.0.49, and
            // leaves out the revision.
            NativeModelWrapper.InitAppdata(appDataRoot,
                "WellaRel Meeting Assistant",
                string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build));
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.ShowOOBEFromSettings });
        }

        /// <summary>
        /// The subscriber decides whether to run CheckFeaturesBeforeExit first, based on the flag
        /// carried in Args.
        /// </summary>
        public void ExitApplication(bool checkBeforeExit = true)
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.CloseClient, Args = checkBeforeExit });
        }

        public void ShowAccountInfoWindow(Window owner)
        {
            ChangeViewEventArgs args = new ChangeViewEventArgs()
            {
                FromView = ViewType.TVSSetting,
                ToView = ViewType.AccountInfo,
                Sender = owner
            };
            ChangeViewEvent?.Invoke(args);
        }


        public void ShowSourceLibaraiesWindow()
        {
            ChangeViewEventArgs args = new ChangeViewEventArgs()
            {
                FromView = ViewType.MainSetting,
                ToView = ViewType.SourceLibrary
            };
            ChangeViewEvent?.Invoke(args);
        }

        public void ShowActivationCodeWindow(Window owner)
        {
            ChangeViewEventArgs args = new ChangeViewEventArgs()
            {
                FromView = ViewType.SettingView,
                ToView = ViewType.ActivationCode,
                Sender = owner
            };
            ChangeViewEvent?.Invoke(args);
        }

        public void CloseActivationCodeWindow()
        {
            CloseViewEventArgs args = new CloseViewEventArgs()
            {
                CloseView = ViewType.ActivationCode
            };
            CloseViewEvent?.Invoke(args);
        }

        public void ShowRatingPromptWindow()
        {
            ChangeViewEventArgs args = new ChangeViewEventArgs()
            {
                ToView = ViewType.RatingPrompt
            };
            ChangeViewEvent?.Invoke(args);
        }

        public void SwitchMicrophoneStatus()
        {
            // Asks the audio device layer to toggle the microphone. IsMicrophoneOn is not changed
            // here.
            DesktopSettings.AudioDevices.MicrophoneToggle(true);
        }

        /// <summary>
        /// Windows hotKey enable setting
        /// </summary>
        /// <param name="enable"></param>
        public bool HandleVoIPChangedEvent(bool enable)
        {
            Logger.Instance.Info(ClassName, "HandleVoIPChangedEvent", string.Format("Begin, VoIP={0}.", enable));

            // Returns whatever HotKeyManager reports for the start or stop, so false means the
            // hotkey change failed, not that VoIP is off.
            bool started = false;
            if (enable)
            {
                // Be careful about the implementation about allow multiple hot keys there.
                started = HotKeyManager.Instance.StartVoIP();
            }
            else
            {
                started = HotKeyManager.Instance.StopVoIP();
            }

            Logger.Instance.Info(ClassName, "HandleVoIPChangedEvent", string.Format("End, VoIP={0}.", started));

            return started;
        }

        public void WindowHintChanged(HintRowItem hintRow)
        {
            WindowHintEvent?.Invoke(hintRow);
        }

        public void HandleLeftBtnStartItemChangedEvent(string startConfig)
        {
            Logger.Instance.Info(ClassName, "HandleLeftBtnStartItemChangedEvent", "Begin, startConfig=" + startConfig + ".");
            // Null or empty becomes "Menu" before it is passed to the notify icon. The
            // right-button handler below follows the same rule.
            if (string.IsNullOrEmpty(startConfig))
            {
                startConfig = "Menu";
            }
            this.ChangeNotifyIconText_LeftBtn(startConfig);
            Logger.Instance.Info(ClassName, "HandleLeftBtnStartItemChangedEvent", "End, startConfig=" + startConfig + ".");
        }

        public void HandleRightBtnStartItemChangedEvent(string startConfig)
        {
            Logger.Instance.Info(ClassName, "HandleRightBtnStartItemChangedEvent", "Begin, startConfig=" + startConfig + ".");
            if (string.IsNullOrEmpty(startConfig))
            {
                startConfig = "Menu";
            }
            this.ChangeNotifyIconText_RightBtn(startConfig);
            Logger.Instance.Info(ClassName, "HandleRightBtnStartItemChangedEvent", "End, startConfig=" + startConfig + ".");
        }

        /// <summary>
        /// Update OOBE info
        /// </summary>
        /// <param name="isAMMEnabled">isAMMEnabled=true, then close OOBE UI;isAMMEnabled=false, then open OOBE UI</param>
        public void UpdateOOBEInfo(bool isAMMEnabled)
        {
            // Updates the in-memory flag and saves "true" or "false" under setting/enable.
            this.IsAMMEnabled = isAMMEnabled;
            ClientConfigManager.Instance.Write("setting", "enable", isAMMEnabled == true ? "true" : "false");
        }

        /// <summary>
        /// Update the VSI status from the auth token
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="authToken"></param>
        /// <param name="vsiEvritraID"></param>
        private void UpdateVSIStatusCheckAuthTokenOnly(string sender, string authToken, string vsiEvritraID)
        {
            // Only the presence of a token counts: any non-empty token marks VSI available. The
            // property setter refreshes the icon before VSIStatusChangedEvent runs, so waiting
            // handlers see the icon already updated.
            if (string.IsNullOrEmpty(authToken))
            {
                IsVSIAvailable = false;
                VSIStatusChangedEvent?.Invoke(IsVSIAvailable);
                Logger.Instance.Info(ClassName, "UpdateVSIStatusCheckAuthTokenOnly", "IsVSIAvailable=false, because authToken is null or empty, vsiEvritraID=" + vsiEvritraID + ".");
            }
            else
            {
                IsVSIAvailable = true;
                VSIStatusChangedEvent?.Invoke(IsVSIAvailable);
                Logger.Instance.Info(ClassName, "UpdateVSIStatusCheckAuthTokenOnly", "IsVSIAvailable=true, vsiEvritraID=" + vsiEvritraID + ".");
            }
        }

        /// <summary>
        /// Returns false when AMM is enabled or the argument is amm:silent, compared
        /// case-insensitively; it returns true in every other case, including a null argument.
        /// </summary>
        private bool CheckShowOOBEOrNot(bool enable, string startupArg)
        {
            Logger.Instance.Info(ClassName, "CheckShowOOBEOrNot", string.Format("enable={0}, startupArg={1}.", enable, startupArg));

            if (enable)
            {
                bool showThisTime = false;
                Logger.Instance.Info(ClassName, "CheckShowOOBEOrNot", string.Format("showThisTime={0}, because voiceEnable=true.", showThisTime));

                return showThisTime;
            }

            if (startupArg != null && startupArg.Equals("amm:silent", StringComparison.OrdinalIgnoreCase))
            {
                bool showThisTime = false;
                Logger.Instance.Info(ClassName, "CheckShowOOBEOrNot", string.Format("showThisTime={0}, because startupArg={1}.", showThisTime, startupArg));
                return showThisTime;
            }

            return true;
        }

        public void QueryAppSettings()
        {
            Logger.Instance.Info(ClassName, "QueryAppSettings", "Begin ");

            try
            {
                ClientMessage clientMessage = new ClientMessage();
                clientMessage.Msg = "Property";
                clientMessage.Command = "Property_Query";
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "QueryAppSettings", "Failed for {0}", ex.Message);
            }

            Logger.Instance.Info(ClassName, "QueryAppSettings", "End");
        }

        private void OnSystemValueChanged(string sourceName, int value)
        {
            // The source name is lower-cased, so any casing of "microphone" matches. Zero means
            // off and any other value, including negatives, means on.
            if (sourceName.ToLower() == "microphone")
            {
                if (value == 0)
                {
                    this.IsMicrophoneOn = false;
                }
                else
                {
                    this.IsMicrophoneOn = true;
                }
            }
        }

        /// <summary>
        /// Only logs the new session at debug level. No state is changed.
        /// </summary>
        private async void OnAudioSessionCreated(string identifier, AudioSessionState state)
        {
            Logger.Instance.Debug(ClassName, "OnAudioSessionCreated", string.Format("state={0}, id={1}", state, identifier));
        }

        /// <summary>
        /// Checks AMM first and then the network. On either failure the user is shown the OOBE
        /// window or a network toast, and false is returned.
        /// </summary>
        private bool CheckClientStatus()
        {
            if (!this.IsAMMEnabled)
            {
                this.ShowOOBEWindow();
                Logger.Instance.Info(ClassName, "CheckClientStatus", string.Format("False. IsAMMEnabled={0}.", this.IsAMMEnabled));
                return false;
            }

            if (!NetworkHelper.CheckNet())
            {
                // BeginInvoke queues the toast on the UI thread and returns at once, so false is
                // returned before the toast appears.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs
                    {
                        ToView = ViewType.CustomToast,
                        MainMessage = NetworkHelper.GetErrorDesc()
                    });
                }));
                Logger.Instance.Info(ClassName, "CheckClientStatus", "False. CheckNet=false.");
                return false;
            }
            return true;
        }



        /// <summary>
        /// With no subscriber, exit is allowed. Otherwise the subscriber's awaited answer decides.
        /// </summary>
        public async Task<bool> CheckFeaturesBeforeExit()
        {
            if (this.CheckFeaturesBeforeExitEvent == null)
            {
                return true;
            }
            else
            {
                return await this.CheckFeaturesBeforeExitEvent();
            }
        }


        /// <summary>
        /// Locks so that overlapping calls are handled one at a time. Logging happens inside the
        /// lock, so the log order matches the order in which arguments are handled.
        /// </summary>
        public void ParseCommandLineArg(string args)
        {
            lock (this._commandLine_Mutex)
            {
                Logger.Instance.Info(ClassName, "ParseCommandLineArg", "commandline parameter={0}", args);

                this.ParseCommandLineArgPrivate(args);
            }
        }

        private void ParseCommandLineArgPrivate(string args)
        {
            Logger.Instance.Info(ClassName, "ParseCommandLineArgPrivate", "Begin, commandline parameter={0}", args);

            // amm:silent is matched case-sensitively here and does nothing. Unknown strings also
            // fall through every case and do nothing.
            if (args != "amm:silent")
            {
                switch (args)
                {
                    // An empty or missing argument opens the main transcription view.
                    case null:
                    case "":
                        this.ActivateTranscribeMain(ViewType.TranscribeMain);
                        break;

                    case "amm:restart":
                        this.ShowNotifyIconContextMenu();
                        break;

                    // If VSI is already available, the view opens now. Otherwise a one-shot
                    // handler waits for the next VSIStatusChangedEvent.
                    case "amm:translation":
                        if (!this.CheckClientStatus())
                        {
                            Logger.Instance.Error(ClassName, "ParseCommandLineArgPrivate", "Client is not ready.");
                            break;
                        }

                        if (this.IsVSIAvailable)
                        {
                            Logger.Instance.Info(ClassName, "ParseCommandLineArgPrivate", "VSIAuthSucceed, Call Translation function by commandline parameter");
                            this.ActivateTranscribeMain(ViewType.TranscribeMain);
                        }
                        else
                        {
                            // Detaching first keeps a single pending handler even if the same
                            // argument arrives twice before the status is known.
                            ViewModelManager.Instance.VSIStatusChangedEvent -= this.HandleCommandLineArg_Translator;
                            ViewModelManager.Instance.VSIStatusChangedEvent += this.HandleCommandLineArg_Translator;
                        }
                        break;

                    case "amm:subtitle":
                        if (!this.CheckClientStatus())
                        {
                            Logger.Instance.Error(ClassName, "ParseCommandLineArgPrivate", "Client is not ready.");
                            break;
                        }

                        if (this.IsVSIAvailable)
                        {
                            Logger.Instance.Info(ClassName, "ParseCommandLineArgPrivate", "VSIAuthSucceed, Call Subtitle function by commandline parameter");
                            this.ActivateSubtitleDirectly();
                        }
                        else
                        {
                            ViewModelManager.Instance.VSIStatusChangedEvent -= this.HandleCommandLineArg_Subtitle;
                            ViewModelManager.Instance.VSIStatusChangedEvent += this.HandleCommandLineArg_Subtitle;
                        }
                        break;

                    // Sets the update flag without a version check, both here and in
                    // SettingViewModel, and tells the main window.
                    case "newversiondetected":
                        this.SyncUpdatePackagePrompt(true);
                        break;

                    case "newversionnotdetected":
                        this.SyncUpdatePackagePrompt(false);
                        break;
                }
            }

            Logger.Instance.Info(ClassName, "ParseCommandLineArgPrivate", "End, commandline parameter={0}", args);
        }

        /// <summary>
        /// Removes itself before acting, so it runs only once. It opens the view on the first
        /// status event without looking at the reported value.
        /// </summary>
        private void HandleCommandLineArg_Translator(bool vsiAvailable)
        {
            ViewModelManager.Instance.VSIStatusChangedEvent -= this.HandleCommandLineArg_Translator;
            Logger.Instance.Info(ClassName, "ParseCommandLineArgPrivate", "Call Translator function by commandline parameter");
            this.ActivateTranscribeMain(ViewType.TranscribeMain);
        }

        /// <summary>
        /// Removes itself first so it runs once, then opens the subtitle view whatever status was
        /// reported.
        /// </summary>
        private void HandleCommandLineArg_Subtitle(bool vsiAvailable)
        {
            ViewModelManager.Instance.VSIStatusChangedEvent -= this.HandleCommandLineArg_Subtitle;
            Logger.Instance.Info(ClassName, "ParseCommandLineArgPrivate", "Call Subtitle function by commandline parameter");
            this.ActivateSubtitleDirectly();
        }

        public void InitSettings()
        {
            // Needs CreateViewModelInstances to have run, since it dereferences the settings view
            // model.
            Instance.SettingViewModelInstance.LoadSettingsFromConfig();
        }

        public void UWPAutoUpdateSettingChanged(bool isAutoUpdate)
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.UWPAutoUpdateSettingChanged, Args = isAutoUpdate });
        }

        public void UWPUpdateCheckManually()
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.UWPUpdateCheckManually});
        }
        public void Win32AutoUpdateSettingChanged(bool isAutoUpdate)
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.Win32AutoUpdateSettingChanged, Args = isAutoUpdate });
        }

        public void Win32UpdateCheckManually()
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs() { Type = MainWindowEventType.Win32UpdateCheckManually});
        }

        /// <summary>
        /// Subscribes to engine events, then sets the feature flags, updates basic settings and
        /// starts the engine on a thread-pool task. The method returns before the engine is ready.
        /// </summary>
        public void InitialVSIEngine(string sender)
        {
            Logger.Instance.Info(ClassName, "InitialVSIEngine", "Begin, sender=" + sender + ".");

            // Detach-then-attach keeps one engine subscription even when both Initial and a later
            // caller start the engine.
            VoiceEngineController.Instance.EngineEvent -= Instance_EngineEvent;
            VoiceEngineController.Instance.EngineEvent += Instance_EngineEvent;

            // The language must already be set. Initial assigns ProductLanguage before it calls
            // this method.
            HttpRequestAgent.SetLanguage(this.ProductLanguage);
            // Exceptions inside this task are not observed here. A null SettingViewModelInstance
            // would stop the engine start without reaching the caller.
            Task.Run(() =>
            {
                TranscribeEditEnabled = true;
                TransferEnabled = true;
                TranslatorEnabled = true;
                TranslatingEnabled = true;
                AiSubtitleEnabled = true;
                VoiceToTextEnabled = true;
                SettingViewModelInstance.UpdateBasicSettings();
                VoiceEngineController.Instance.Initial(IsAMMEnabled);
            });
            Logger.Instance.Info(ClassName, "InitialVSIEngine", "End, sender=" + sender + ".");
        }

        /// <summary>
        /// Ignores null arguments and any event type other than VsiInitial and TextMessage.
        /// </summary>
        private void Instance_EngineEvent(object sender, EngineEventArgs e)
        {
            if (e == null)
            {
                Logger.Instance.Info(ClassName, "Instance_EngineEvent", "Do nothing as engine event args is null.");
                return;
            }

            switch (e.Type)
            {
                case EngineEventType.VsiInitial:
                    // An initial property set that is missing or of the wrong type is skipped, and
                    // VSI status is left as it was.
                    VsiProperty vsiProperty = e.Args as VsiProperty;
                    if (vsiProperty != null)
                    {
                        // The speech service configs are updated before the VSI status, so a
                        // waiting command-line handler finds them set.
                        SpeechServiceManager.Instance.UpdateVoiceToTextConfig(vsiProperty.VoiceToTextConfig);
                        SpeechServiceManager.Instance.UpdateTranscribeFiled(vsiProperty.TranscribeField);
                        UpdateVSIStatusCheckAuthTokenOnly("Instance_EngineEvent", vsiProperty.AuthToken, vsiProperty.EvritraID);
                    }

                    break;
                case EngineEventType.TextMessage:
                    // Only ServiceMessage payloads are forwarded; anything else is dropped.
                    if (!(e.Args is ServiceMessage rmess))
                    {
                        break;
                    }
                    else
                    {
                        HandleEngineMessage(rmess);
                    }
                    break;
            }
        }

        public void UpdateEvritraIDInfo(EvritraIDData data, string command)
        {
            VoiceEngineController.Instance.HandleEvritraIDChangedEvent(data, command);
        }

        /// <summary>
        /// Raised by EvritraIDManager after a sign-in change. It forwards the current account data
        /// to the engine and reloads history for that account.
        /// </summary>
        void OnEvritraIDSwitched(int code)
        {
            // 0表示退出
            // 1表示登录
            Logger.Instance.Info(ClassName, "OnEvritraIDSwitched", string.Format("Begin and code = {0}", code));

            EvritraIDData data = EvritraIDManager.Instance.GetEvritraIDData();
            // Only code 1 counts as a login. Every other value, 0 or not, is handled as a logout,
            // which resets history with a null user.
            if (code == 1)
            {
                UpdateEvritraIDInfo(data, "EvritraID_Login");
                Model.HistoryStore.HistoryManager.Instance.Init(data.UserName);
            }
            else
            {
                UpdateEvritraIDInfo(data, "EvritraID_Logout");
                Model.HistoryStore.HistoryManager.Instance.Init(null);
            }

            Logger.Instance.Info(ClassName, "OnEvritraIDSwitched", "End");
        }

        /// <summary>
        /// Logs every device name, then pushes the same list and default device to three view
        /// models. It needs CreateViewModelInstances to have run.
        /// </summary>
        public void UpdateSoundDeviceList(ObservableCollection<SoundDevice> devList, SoundDevice dev)
        {
            foreach (var device in devList)
            {
                Logger.Instance.Debug(ClassName, device.DeviceName);
            }

            if (dev != null)
            {
                Logger.Instance.Debug(ClassName, "Setting default device:" + dev.DeviceName);
            }

            MainEnterViewModelInstance.UpdateSoundDeviceList(devList, dev);
            TranslateViewModelInstance.UpdateSoundDeviceList(devList, dev);
            RecorderViewModelInstance.UpdateSoundDeviceList(devList, dev);
        }

        /// <summary>
        /// Maps Windows power broadcast codes. Only a suspend changes behaviour, by stopping
        /// transcription; the other codes are just logged.
        /// </summary>
        public void OnPowerEvent(int eventType, nint eventData)
        {
            switch (eventType)
            {
                case PBT_POWERSETTINGCHANGE:
                    // eventData is read as a POWERBROADCAST_SETTING only for the setting-change
                    // code. Values 0, 1 and 2 are logged as monitor off, on and dimmed; any other
                    // value is ignored.
                    NativeHelper.POWERBROADCAST_SETTING ps = (NativeHelper.POWERBROADCAST_SETTING)Marshal.PtrToStructure(eventData, typeof(NativeHelper.POWERBROADCAST_SETTING));
                    if (ps.Data == 0)
                    {
                        Logger.Instance.Info(ClassName, "OnPowerEvent", "Monitor Power Off");
                    }
                    else if (ps.Data == 1)
                    {
                        Logger.Instance.Info(ClassName, "OnPowerEvent", "Monitor Power On");
                    }
                    else if (ps.Data == 2)
                    {
                        Logger.Instance.Info(ClassName, "OnPowerEvent", "Monitor Power Dimm");
                    }
                    break;
                // Transcription is stopped as the machine suspends. Nothing restarts it on resume.
                case PBT_APMSUSPEND:
                    Logger.Instance.Info(ClassName, "OnPowerEvent", "eventType=PBT_APMSUSPEND");
                    VoiceRecognizeController.Instance.TranscribeStop();
                    break;
                case PBT_APMSTANDBY:
                    Logger.Instance.Info(ClassName, "OnPowerEvent", "eventType=PBT_APMSTANDBY");
                    break;
                case PBT_APMRESUMESUSPEND:
                    Logger.Instance.Info(ClassName, "OnPowerEvent", string.Format("eventType=PBT_APMRESUMESUSPEND"));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Passes each client message from the speech service straight to the engine, so the two
        /// are linked only through this class.
        /// </summary>
        private void Instance_SendMessageToServiceEvent(object sender, ClientMessage message)
        {
            VoiceEngineController.Instance.HandleClientMessage(message);
        }

        /// <summary>
        /// Routes engine text messages by their Msg field, always passing 0 as the second argument.
        /// Any other Msg value is dropped.
        /// </summary>
        private void HandleEngineMessage(ServiceMessage message)
        {
            switch (message.Msg)
            {
                case "Translation":
                    SpeechServiceManager.Instance.ProcessTranslationMessage(message, 0);
                    break;
                case "Others":
                    SpeechServiceManager.Instance.ProcessOtherMessage(message, 0);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Process device event.
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="value"></param>
        void Instance_MeetingDeviceEvent(HidEventType evt, int value)
        {
            //Detect the meeting button switching speech channel
            if (evt == HidEventType.key_event && value == 0xFE)
            {
                // Reacts only when a settings key binding exists. Its first item chooses the view:
                // "Translator" opens the translator, and "Menu" or any other value opens the menu.
                if (SettingViewModelInstance.HIKey != null)
                {
                    ViewType viewType = ViewType.Menu;
                    switch (SettingViewModelInstance.HIKey.Item1)
                    {
                        case "Menu":
                            viewType = ViewType.Menu;
                            break;
                        case "Translator":
                            viewType = ViewType.Translator;
                            break;
                    }
                    ChangeViewEvent(new ChangeViewEventArgs { ToView = viewType });
                }
            }
        }

        /// <summary>
        /// Notifies the main window whether a new update package is available.
        /// </summary>
        public void HasNewUpdatePackageChanged(bool hasNewUpdatePackage)
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs { Type = MainWindowEventType.HasNewUpdatePackage, Args = hasNewUpdatePackage });
        }

        /// <summary>
        /// Keeps this class and the settings view model in step, then notifies the main window. The
        /// notify icon is not refreshed.
        /// </summary>
        public void SyncUpdatePackagePrompt(bool hasNewPackage)
        {
            Logger.Instance.Info(ClassName, "SyncUpdatePackagePrompt", string.Format("HasNewPackage={0}.", hasNewPackage));
            this.HasNewUpdatePackage = hasNewPackage;
            this.SettingViewModelInstance.HasNewUpdatePackage = hasNewPackage;
            this.HasNewUpdatePackageChanged(hasNewPackage);
        }

        /// <summary>
        /// Builds the icon from two inputs. For example, available with the microphone off gives
        /// VSIAvailableMicrophoneMute, and unavailable gives VSIUnavailable whatever the microphone
        /// state.
        /// </summary>
        private void SyncNotifyIcon(bool? isVSIAvailable, bool isMicrophoneOn, bool hasNewPackage)
        {
            VSIStatusType iconType;
            if (isVSIAvailable != null && isVSIAvailable == true)
            {
                if (isMicrophoneOn)
                {
                    iconType = VSIStatusType.VSIAvailable;
                }
                else
                {
                    iconType = VSIStatusType.VSIAvailableMicrophoneMute;
                }
            }
            else
            {
                iconType = VSIStatusType.VSIUnavailable;
            }

            this.ChangeNotifyIcon(iconType);
        }

        /// <summary>
        /// Only a successful add-in start rebuilds the context menu. A false value is ignored.
        /// </summary>
        public void OnAddinInitialed(bool isInitialed)
        {
            if (isInitialed)
            {
                this.ChangeNotifyIconContextMenu();
            }
        }
        #endregion
    }
}
