/*
 * Turns speech-service results and error or alarm codes into view-model state that the bound UI
 * watches. ProcessTranscribeData drops results unless the engine is Started or Stopping, builds a
 * TranslateItem, resolves the speaker through SpeakerIDNames and hands the item to the virtual
 * UpdateUIText. AddItemToList appends an item only when IsNewSentence finds its sentence neither
 * in the list nor completed in one of the two caches. ProcessErrorInfor maps error codes to
 * notifications on the UI dispatcher. Assigning Notification arms a one-shot timer that later
 * hides it and may restart the engine through StartPrivate, either at once or when the VSI status
 * event reports true.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Common;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.ViewModel.common;
using Evritra.Voice.VoiceViewModel.ViewModel.TranscribeMain;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using Color = System.Drawing.Color;
using Timer = System.Timers.Timer;

namespace Evritra.Voice.VoiceViewModel
{
    public class TranscribeDataParserBase : SoundDeviceViewModelBase
    {
        #region Private Variable

        /// <summary>
        /// Base class name
        /// </summary>
        private string BaseClassName = "TranscribeDataParserBase";

        /// <summary>
        /// One-shot timer for the current auto-hiding notification. It is replaced each time a new
        /// auto-hide notification is set, and its own Elapsed handler sets it to null after it
        /// fires.
        /// </summary>
        private Timer _autoHideNotificationTimer;
        /// <summary>
        /// Caches read by IsNewSentence. Items whose speaker name equals Text_Local are checked
        /// against _cacheManager2, and all others against _cacheManager.
        /// </summary>
        internal CacheManager _cacheManager = new CacheManager();
        internal CacheManager _cacheManager2 = new CacheManager();
        private ObservableCollection<TranslateItem> _transcribeDataItems = new ObservableCollection<TranslateItem>();
        private TranslateItem _currentTranscribeItem = new TranslateItem();
        private TranslateItem _currentTranscribeItem2 = new TranslateItem();
        /// <summary>
        /// Gates ProcessTranscribeData, which only accepts results while this is Started or
        /// Stopping. ProcessErrorInfor resets it to Ready before handling any code.
        /// </summary>
        private SpeechEngineStateEnum _engineStateForUser = SpeechEngineStateEnum.Ready;
        /// <summary>
        /// Cleared whenever Notification is assigned.
        /// </summary>
        protected bool _windowHintShowing = false;
        private NotificationInfo _notification = new NotificationInfo();
        /// <summary>
        /// Time of the last error that can auto-restart. Together with _isRestarting it decides
        /// whether the next such error gets AutoRestart.
        /// </summary>
        private DateTimeOffset _restartDateTime;
        /// <summary>
        /// Set true by each auto-restart-capable error. Cleared only by a timer handler whose
        /// notification had AutoRestart.
        /// </summary>
        private bool _isRestarting = false;
        /// <summary>
        /// AddItemToList resets this to zero whether or not the item was actually added.
        /// </summary>
        internal int _dropItemCount = 0;
        /// <summary>
        /// Speakers seen so far, keyed by DislogId plus Id. The first entry for a key keeps its
        /// Name for every later result with that key.
        /// </summary>
        private ObservableCollection<Speaker> _speakerIDNames = new ObservableCollection<Speaker>();
        private bool _isVsiAuthorized;
        private bool _isNotificationVisible;
        /// <summary>
        /// When this is Visible, ProcessTranscribeData attaches a Speaker to each item. Otherwise
        /// CurrentPerson is left as the TranslateItem constructor sets it.
        /// </summary>
        private Visibility _speakerVisibility;

        #endregion


        #region Public Variable

        /// <summary>
        /// ASCII and full-width punctuation characters.
        /// </summary>
        public char[] punctuationTable = new char[] { ',', '.', '?', '!', ':', ';', '，', '。', '！', '：', '；', '？', ',', '、' };

        #endregion

        #region Property

        /// <summary>
        /// Translate items
        /// </summary>
        public ObservableCollection<TranslateItem> TranscribeDataItems
        {
            get { return _transcribeDataItems; }
            set
            {
                _transcribeDataItems = value;
                OnPropertyChanged("TranscribeDataItems");
            }
        }

        public TranslateItem CurrentTranscribeItem
        {
            get
            {
                return _currentTranscribeItem;
            }
            set
            {
                _currentTranscribeItem = value;
                OnPropertyChanged("CurrentTranscribeItem");
            }
        }

        public TranslateItem CurrentTranscribeItem2
        {
            get
            {
                return _currentTranscribeItem2;
            }
            set
            {
                _currentTranscribeItem2 = value;
                OnPropertyChanged("CurrentTranscribeItem2");
            }
        }

        public SpeechEngineStateEnum EngineStateForUser
        {
            get { return _engineStateForUser; }
            set
            {
                _engineStateForUser = value;
                OnPropertyChanged("EngineStateForUser");
            }
        }

        public bool IsVsiAuthorized
        {
            get { return _isVsiAuthorized; }
            set
            {
                _isVsiAuthorized = value;
                OnPropertyChanged("IsVsiAuthorized");
            }
        }


        /// <summary>
        /// Order matters here: clear the hint flag, store the value, raise the change, then arm or
        /// stop the auto-hide timer for the new value.
        /// </summary>
        public NotificationInfo Notification
        {
            get { return _notification; }
            set
            {
                _windowHintShowing = false;
                _notification = value;

                OnPropertyChanged("Notification");

                CheckAutoHideNotification(value);
            }
        }

        /// <summary>
        /// Arms a fresh one-shot timer for an auto-hide notification. For null or non-auto-hide
        /// notifications it only stops any running timer, which stays referenced and undisposed.
        /// </summary>
        private void CheckAutoHideNotification(NotificationInfo notification)
        {
            if (notification != null && notification.AutoHide)
            {
                // Enforces a minimum of 10000 ms. For example, AutoHideTime 3000 gives 10000, and
                // 15000 stays 15000.
                int time = (notification.AutoHideTime < 10000) ? 10000 : notification.AutoHideTime;
                // The previous timer is disposed so that only the newest notification's timer can
                // hide or restart.
                if (_autoHideNotificationTimer != null)
                {
                    _autoHideNotificationTimer.Stop();
                    _autoHideNotificationTimer.Dispose();
                }
                _autoHideNotificationTimer = new Timer(time);
                _autoHideNotificationTimer.Elapsed += (s, e) =>
                {
                    // Elapsed runs on a thread-pool thread and can still arrive from a timer that
                    // has since been replaced. That stale callback must not hide the newer
                    // notification or restart the engine.
                    if (!ReferenceEquals(s, _autoHideNotificationTimer))
                    {
                        return;
                    }
                    // If not yet authorized, the restart waits for VSIStatusChanged to report
                    // true; otherwise it restarts immediately.
                    if (notification.AutoRestart)
                    {
                        if (!IsVsiAuthorized)
                        {
                            // Removing before adding keeps this handler subscribed at most once,
                            // however many notifications fire.
                            ViewModelManager.Instance.VSIStatusChangedEvent -= VSIStatusChanged;
                            ViewModelManager.Instance.VSIStatusChangedEvent += VSIStatusChanged;
                        }
                        else
                        {
                            StartPrivate();
                        }
                        // Clearing this lets a further error within 15 seconds of the last one be
                        // shown without AutoRestart.
                        _isRestarting = false;
                    }
                    IsNotificationVisible = false;
                    // Null means no timer is pending, so a later CheckAutoHideNotification has
                    // nothing to stop or dispose.
                    _autoHideNotificationTimer = null;
                };
                _autoHideNotificationTimer.AutoReset = false;
                _autoHideNotificationTimer.Enabled = true;
                _autoHideNotificationTimer.Start();
            }
            else
            {
                if (_autoHideNotificationTimer != null)
                {
                    _autoHideNotificationTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Restarts on a true status. The handler is not removed here, so each later true status
        /// also calls StartPrivate.
        /// </summary>
        private void VSIStatusChanged(bool type)
        {
            if (type)
            {
                StartPrivate();
            }
        }

        public bool IsNotificationVisible

        {
            get { return _isNotificationVisible; }
            set
            {
                _isNotificationVisible = value;
                OnPropertyChanged("IsNotificationVisible");
            }
        }

        /// <summary>
        /// Empty hooks for subclasses. OnCloseNotification is the close action of every
        /// notification built in this class, and StartPrivate is both the timeout link action and
        /// the auto-restart target.
        /// </summary>
        protected virtual void OnCloseNotification()
        {
        }

        /// <summary>
        /// Link action of the ERR_AUDIO_OUTPUT_UNAVAILABLE notification.
        /// </summary>
        public virtual void ChangedUsedOutputDevice()
        {
        }

        protected virtual void StartPrivate()
        {
        }

        /// <summary>
        /// Called first for the LONG_TIME_TRANSLATION alarm.
        /// </summary>
        public virtual void StopPrivate()
        {
        }

        public ObservableCollection<Speaker> SpeakerIDNames
        {
            get { return _speakerIDNames; }
            set
            {
                _speakerIDNames = value;
                OnPropertyChanged("SpeakerIDNames");
            }
        }

        public Visibility SpeakerVisibility
        {
            get { return _speakerVisibility; }
            set
            {
                _speakerVisibility = value;
                OnPropertyChanged("SpeakerVisibility");
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Runs synchronously on the WPF dispatcher, so callers on other threads block until it
        /// finishes. Exceptions inside are logged and swallowed, and unknown codes fall to a
        /// generic message.
        /// </summary>
        protected void ProcessErrorInfor(string errorCode, string errorMsg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    Logger.Instance.Error(BaseClassName, "ProcessErrorInfor", "Start and errorMsg is {0}", errorCode);
                    // Every code, including NO_BALANCE and ERR_DEVICE_UNAVAILABLE, first returns
                    // the user-facing state to Ready.
                    EngineStateForUser = SpeechEngineStateEnum.Ready;
                    switch (errorCode)
                    {
                        case "TRANSLATION_START_FAILED":
                        case "CONNECTION_ERROR":
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.NetWorkErrorMsg2,
                                CloseNotifiCationAction = OnCloseNotification
                            };
                            break;
                        case "TIME_OUT":
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.TranslateTimeoutPrompt,
                                CloseNotifiCationAction = OnCloseNotification,
                                HyperLinkAction = StartPrivate,
                                LinkText = StringResources.TranslateTimeoutPrompt_LinkText,
                            };
                            break;
                        // No notification is shown; the balance prompt is routed to the subtitle
                        // or main view according to the current window state.
                        case "NO_BALANCE":
                            var viewType = ViewModelManager.Instance.TranslateViewModelInstance.CurrentWindowState == TrancribeWindowState.Subtitle ? Common.ViewType.TranslateSubtitle : Common.ViewType.TranslateMainview;
                            BalanceManager.Instance.PromptForNoBalance(viewType, null);
                            break;
                        // Auto-hides and auto-restarts when a restart is already pending or the
                        // previous such error was over 15 s ago. Trace: first error gives true;
                        // its timer restarts and clears _isRestarting; a repeat 12 s after the
                        // first gives false; a further one while still flagged gives true.
                        case "NETWORK_ERROR":
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.NetWorkErrorMsg + StringResources.Notification_AutoRestart,
                                CloseNotifiCationAction = OnCloseNotification,
                                AutoHide = true,
                                AutoRestart = _isRestarting || DateTimeOffset.Now - _restartDateTime > TimeSpan.FromSeconds(15)
                            };
                            // Recorded after the initializer above, so the AutoRestart decision
                            // sees the previous error's time and flag.
                            _restartDateTime = DateTimeOffset.Now;
                            _isRestarting = true;
                            break;
                        // Same auto-hide and restart rule as NETWORK_ERROR.
                        case "SERVER_ERROR":
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.NetWorkErrorMsg2 + StringResources.Notification_AutoRestart,
                                CloseNotifiCationAction = OnCloseNotification,
                                AutoHide = true,
                                AutoRestart = _isRestarting || DateTimeOffset.Now - _restartDateTime > TimeSpan.FromSeconds(15)
                            };
                            _restartDateTime = DateTimeOffset.Now;
                            _isRestarting = true;
                            break;
                        case "ACCOUNT_OCCUPIED":
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.Account_Occupied,
                                CloseNotifiCationAction = OnCloseNotification,
                            };
                            break;
                        case "LONGTIME_NORESULT_TRANSLATION":
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.TranslateTimeoutPrompt,
                                CloseNotifiCationAction = OnCloseNotification,
                                HyperLinkAction = StartPrivate,
                                LinkText = StringResources.TranslateTimeoutPrompt_LinkText,
                            };
                            break;
                        // Same auto-hide and restart rule as NETWORK_ERROR.
                        case "CONNECTION_RESET":
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.Service_Connection_Reset + StringResources.Notification_AutoRestart,
                                CloseNotifiCationAction = OnCloseNotification,
                                AutoHide = true,
                                AutoRestart = _isRestarting || DateTimeOffset.Now - _restartDateTime > TimeSpan.FromSeconds(15)
                            };
                            _restartDateTime = DateTimeOffset.Now;
                            _isRestarting = true;
                            break;
                        case "ERR_AUDIO_OUTPUT_UNAVAILABLE":
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                CloseNotifiCationAction = OnCloseNotification,
                                HyperLinkAction = ChangedUsedOutputDevice,
                                LinkText = StringResources.SoundDevice_OpenPage,
                            };
                            break;
                        case "ERR_AUDIO_INPUT_UNAVAILABLE":
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                CloseNotifiCationAction = OnCloseNotification,
                                LinkText = StringResources.SoundInputDevice_OpenPage,
                            };
                            break;
                        // Same auto-hide and restart rule as NETWORK_ERROR.
                        case "INTERNAL_ERROR":
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.Notification_InternalError + StringResources.Notification_AutoRestart,
                                CloseNotifiCationAction = OnCloseNotification,
                                AutoHide = true,
                                AutoRestart = _isRestarting || DateTimeOffset.Now - _restartDateTime > TimeSpan.FromSeconds(15)
                            };
                            _restartDateTime = DateTimeOffset.Now;
                            _isRestarting = true;
                            break;
                        // Only the Ready reset and logging apply; no notification is shown.
                        case "ERR_DEVICE_UNAVAILABLE":
                            break;
                        default:
                            if (this.EngineStateForUser == SpeechEngineStateEnum.Stopping || this.EngineStateForUser == SpeechEngineStateEnum.Begining)
                            {
                                Logger.Instance.Info(
                                        BaseClassName,
                                        "ProcessErrorInfor",
                                        string.Format("Retrun because this engine is {0}", this.EngineStateForUser));
                                // This return leaves the dispatcher callback early, so the End log
                                // is skipped.
                                return;
                            }

                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.Default_ErrorMessage,
                                CloseNotifiCationAction = OnCloseNotification
                            };
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(
                            BaseClassName,
                            "ProcessErrorInfor",
                            "Failed for {0}", ex.Message);
                }
                Logger.Instance.Info(
                        BaseClassName,
                        "ProcessErrorInfor",
                        "End");
            });
        }
        /// <summary>
        /// Unlike ProcessErrorInfor, this runs on the caller's thread. LONG_GAP_TRANSLATION and
        /// unknown codes only log, and exceptions are logged and swallowed.
        /// </summary>
        protected void ProcessAlarmInformation(string errorCode)
        {
            try
            {
                Logger.Instance.Error(BaseClassName, "ProcessAlarmInformation", "Start and errorCode is {0}", errorCode);
                switch (errorCode)
                {
                    case "LONG_TIME_TRANSLATION":
                        // The engine is stopped before the prompt appears.
                        StopPrivate();
                        IsNotificationVisible = true;
                        Notification = new NotificationInfo()
                        {
                            PreText = StringResources.TooLongTimePrompt,
                            CloseNotifiCationAction = OnCloseNotification,
                            LinkText = StringResources.TranslateTimeoutPrompt_LinkText,
                        };
                        break;
                    case "LOW_WATER_BALANCE":
                        IsNotificationVisible = true;
                        Notification = new NotificationInfo()
                        {
                            CloseNotifiCationAction = OnCloseNotification,
                            HyperLinkAction = BalanceManager.Instance.StartPurchase,
                            LinkText = StringResources.ServiceExpiredReminder,
                        };
                        break;
                    case "LONG_GAP_TRANSLATION":
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(
                        BaseClassName,
                        "ProcessAlarmInformation",
                        "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info(
                    BaseClassName,
                    "ProcessAlarmInformation",
                    "End");
        }

        /// <summary>
        /// True only when SentenceId is non-empty, no listed item shares both SentenceId and
        /// speaker name, and the speaker's cache holds no completed item with that SentenceId.
        /// Example: a Local "s1" with a Remote "s1" listed but a completed "s1" in _cacheManager2
        /// gives false.
        /// </summary>
        protected bool IsNewSentence(TranslateItem item)
        {
            Logger.Instance.Info(
                    BaseClassName,
                    "IsNewSentence",
                    "Begin");
            bool issignSentence = false;
            // Matching needs both SentenceId and speaker name, so the same sentence id from two
            // speakers counts as two sentences. The lookup reads item.CurrentPerson.Name.
            if (TranscribeDataItems.Where(r => (r.SentenceId == item.SentenceId) && r.CurrentPerson.Name == item.CurrentPerson.Name).FirstOrDefault() == null && !string.IsNullOrEmpty(item.SentenceId))    // 暂时用这个办法判断新句子or老句子
            {
                // Check Cache
                if (item.CurrentPerson.Name == StringResources.Text_Local)
                {
                    if (_cacheManager2.CachedItems.Any(t => t.Item.SentenceId == item.SentenceId && t.Item.IsCompleted == true) == false)
                    {
                        issignSentence = true;
                    }
                }
                else
                {
                    if (_cacheManager.CachedItems.Any(t => t.Item.SentenceId == item.SentenceId && t.Item.IsCompleted == true) == false)
                    {
                        issignSentence = true;
                    }
                }
            }

            Logger.Instance.Info(
                    BaseClassName,
                    "IsNewSentence",
                    string.Format("End return value is {0}", issignSentence));
            return issignSentence;
        }

        /// <summary>
        /// Appends only first sightings of a sentence; later chunks are ignored here. Any
        /// exception, including one from IsNewSentence, is logged and swallowed, and then the drop
        /// counter is not reset.
        /// </summary>
        protected void AddItemToList(TranslateItem translateItem)
        {
            try
            {
                Logger.Instance.Info(
                        BaseClassName,
                        "AddItemToList",
                        "Begin");

                if (IsNewSentence(translateItem))
                {
                    // A sentence's first chunk starts where it ends. For example, end offset 1200
                    // gives start 1200.
                    translateItem.CurrentItemStartOffset = translateItem.CurrentItemEndOffset;
                    Logger.Instance.Info(
                            BaseClassName,
                            "AddItemToList",
                            string.Format("Add item startoffset={0}", translateItem.CurrentItemStartOffset));
                    TranscribeDataItems.Add(translateItem);
                }
                _dropItemCount = 0;
                Logger.Instance.Info(
                        BaseClassName,
                        "AddItemToList",
                        string.Format("End and this.TranscribeDataItems.count={0}", TranscribeDataItems.Count));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(
                        this.BaseClassName,
                        "AddItemToList",
                        "Failed for " + ex.Message);
            }
        }
        /// <summary>
        /// Converts one service result into a TranslateItem and passes it to UpdateUIText. Empty
        /// source text and results outside Started or Stopping are dropped before any item is
        /// built.
        /// </summary>
        protected void ProcessTranscribeData(EventArgs e)
        {
            Logger.Instance.Info(
                    BaseClassName,
                    "ProcessTranslateData",
                    "Begin");

            // Results that arrive while the engine is neither started nor stopping are discarded.
            if (EngineStateForUser != SpeechEngineStateEnum.Started && EngineStateForUser != SpeechEngineStateEnum.Stopping)
            {
                return;
            }

            TranslateItem t = null;
            // Any other EventArgs still yields an empty TranslateItem that goes on to
            // UpdateUIText.
            if (e is ServiceTranslationEventArgs)
            {
                ServiceTranslationEventArgs serviceTranslationEventArgs = e as ServiceTranslationEventArgs;
                if (string.IsNullOrEmpty(serviceTranslationEventArgs.SourceText))
                {
                    Logger.Instance.Error(BaseClassName,
                        "ProcessTranslateData",
                        "return because the return translate value is null");
                    return;
                }
                // int.Parse throws for a non-numeric or null SequenceID, and nothing in this
                // method catches it. Target text is blanked when the result's source and target
                // languages are equal.
                t = new TranslateItem
                {
                    SentenceId = serviceTranslationEventArgs.SentenceId,
                    SequenceID = int.Parse(serviceTranslationEventArgs.SequenceID),
                    SourceText = serviceTranslationEventArgs.SourceText,
                    TargetText = serviceTranslationEventArgs.SourceLang == serviceTranslationEventArgs.TargetLang ? "" : serviceTranslationEventArgs.TargetText,
                    CurrentItemEndOffset = serviceTranslationEventArgs.CurrentOffset,
                    CurrentTime = serviceTranslationEventArgs.CurrentTime,
                    IsCompleted = serviceTranslationEventArgs.IsEnd,
                };
                // A trimmed SpeakerId of "1" means Local; anything else, null included, means
                // Remote. A speaker already in SpeakerIDNames keeps its saved Name instead.
                if (SpeakerVisibility == Visibility.Visible)
                {
                    var name = StringResources.Text_Remote;
                    if (serviceTranslationEventArgs.SpeakerId != null && serviceTranslationEventArgs.SpeakerId.Trim().Equals("1"))
                    {
                        name = StringResources.Text_Local;
                    }

                    var speaker = new Speaker
                    {
                        DislogId = serviceTranslationEventArgs.DislodId,
                        Id = serviceTranslationEventArgs.SpeakerId,
                        Name = name
                    };
                    if (SpeakerIDNames.Any(a => a.DislogId == speaker.DislogId && a.Id == speaker.Id))
                    {
                        var exsitSaved = SpeakerIDNames.Where(a => a.DislogId == speaker.DislogId && a.Id == speaker.Id).First();
                        speaker.Name = exsitSaved.Name;
                    }
                    else
                    {
                        SpeakerIDNames.Add(speaker);
                    }
                    t.CurrentPerson = speaker;
                }
            }
            else
            {
                t = new TranslateItem();
            }

            var ConfigInstance = ViewModelManager.Instance.TranslateViewModelInstance.ConfigInstance;
            // A second blanking check on the configured language IDs. With null-conditional
            // access, a null config or two null languages compare null == null, which also blanks
            // the target.
            if (ConfigInstance?.CurrentSourceLanguage?.ID == ConfigInstance?.CurrentTargetLanguage?.ID)
            {
                t.TargetText = string.Empty;
            }

            // The subclass decides what to display. The base implementation does nothing.
            this.UpdateUIText(t);
            Logger.Instance.Info(
                    BaseClassName,
                    "ProcessTranslateData",
                    "End");
        }
        /// <summary>
        /// Receives every item ProcessTranscribeData builds; does nothing here.
        /// </summary>
        protected virtual void UpdateUIText(TranslateItem translateItem)
        {
        }

        protected virtual void WriteItemToFile(TranslateItem item)
        {
        }

        #endregion
    }
}
