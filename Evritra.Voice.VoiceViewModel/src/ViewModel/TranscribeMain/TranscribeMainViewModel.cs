using Evritra.Voice.Common;
using Evritra.Voice.DataModels.UI;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceEngine;
using Evritra.Voice.VoiceSpeechService;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel.Transcribe;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Evritra.Voice.VoiceViewModel.ViewModel.TranscribeMain
{
    /// <summary>
    /// Live transcription and translation of a meeting: starts and stops the engine's session
    /// through SpeechServiceManager, turns its results into TranslateItems and stores the meeting
    /// in the records when it ends.
    /// </summary>
    public class TranscribeMainViewModel : TranscribeDataParserBase
    {
        private const string ClassName = nameof(TranscribeMainViewModel);

        private TrancribeWindowState _currentWindowState = TrancribeWindowState.None;
        private bool _isTranslateEnd = true;
        private bool _subtitleWindowOpen;
        private string _meetingName;
        private int _soundIntensity;
        private TaskCompletionSource<bool> _stopped;

        /// <summary>
        /// Raised to open a stored meeting in the play-back view, with the language to show.
        /// </summary>
        public event Action<HistoryProperty, string> LoadHistoryEvent;

        public TranscribeMainViewModel()
        {
            SpeakerVisibility = Visibility.Visible;
            SpeechServiceManager.Instance.TranslationEvent += OnTranslationEvent;
            StopTranslationCommand = new DelegateCommand(param => WillCloseWindow());
        }

        /// <summary>
        /// Ends the live session as closing the window does, after the user confirms.
        /// </summary>
        public ICommand StopTranslationCommand { get; }

        public TranscribeLanguageConfig ConfigInstance { get; } = new TranscribeLanguageConfig();

        /// <summary>
        /// Whether the running session translates, or only transcribes.
        /// </summary>
        public bool IsTranslation { get; private set; }

        /// <summary>
        /// Whether the audio of the session is kept when it is stored; the stop dialog sets it.
        /// </summary>
        public bool IsSaveFile { get; set; } = true;

        public TrancribeWindowState CurrentWindowState
        {
            get { return _currentWindowState; }
            set
            {
                _currentWindowState = value;
                OnPropertyChanged("CurrentWindowState");
            }
        }

        public bool IsTranslateEnd
        {
            get { return _isTranslateEnd; }
            set
            {
                _isTranslateEnd = value;
                OnPropertyChanged("IsTranslateEnd");
            }
        }

        public bool SubtitleWindowOpen
        {
            get { return _subtitleWindowOpen; }
            set
            {
                _subtitleWindowOpen = value;
                OnPropertyChanged("SubtitleWindowOpen");
            }
        }

        public string MeetingName
        {
            get { return _meetingName; }
            set
            {
                _meetingName = value;
                OnPropertyChanged("MeetingName");
            }
        }

        public int SoundIntensity
        {
            get { return _soundIntensity; }
            set
            {
                _soundIntensity = value;
                OnPropertyChanged("SoundIntensity");
            }
        }

        /// <summary>
        /// Starts a new live meeting: a translation, or a transcription in the transcribe language.
        /// </summary>
        public void StartTranslate(bool isTranslation)
        {
            if (!IsTranslateEnd)
            {
                return;
            }
            IsTranslation = isTranslation;
            StartPrivate();
        }

        /// <summary>
        /// Asks the user to end a running session and stores it; false keeps the window open.
        /// </summary>
        public async Task<bool> WillCloseWindow()
        {
            if (IsTranslateEnd)
            {
                return true;
            }
            bool? answer = ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs
            {
                ToView = ViewType.StopTranslateDialog,
                FromView = ViewType.TranslateView,
                Title = StringResources.Dialog_Confirm_Title,
                MainMessage = StringResources.StopTranslatePrompt,
                MessageDialogType = Dialog_Type.Confirm,
                YesBtn_Text = StringResources.Dialog_Yes,
                NoBtn_Text = StringResources.Dialog_No,
                Data = false
            });
            if (answer == false || answer == null && ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                return false;
            }
            await StopTranslation();
            return true;
        }

        /// <summary>
        /// Hides the low-balance notice once the balance is enough again.
        /// </summary>
        public void ResetLowBalance()
        {
            if (Notification?.LinkText == StringResources.ServiceExpiredReminder)
            {
                IsNotificationVisible = false;
            }
        }

        /// <summary>
        /// Starts the engine's session; a session that stopped on an error restarts into the same
        /// meeting.
        /// </summary>
        protected override void StartPrivate()
        {
            if (IsTranslateEnd)
            {
                HistoryProperty item = HistoryManager.Instance.CreateMeeting(IsTranslation ? MeetingType.Translation : MeetingType.Transcription);
                ConfigInstance.CurrentNewMeetingItem = item;
                MeetingName = item.Name;
                TranscribeDataItems.Clear();
                SpeakerIDNames.Clear();
                IsTranslateEnd = false;
            }
            string from = IsTranslation ? ConfigInstance.CurrentSourceLanguage?.ID : ConfigInstance.CurrentTranscribeLanguage?.ID;
            string to = IsTranslation ? ConfigInstance.CurrentTargetLanguage?.ID : from;
            Logger.Instance.Info(ClassName, "StartPrivate", "from={0}, to={1}", from, to);
            EngineStateForUser = SpeechEngineStateEnum.Begining;
            SpeechServiceManager.Instance.StartTranslation(new TranslationRequestData
            {
                Source = InputSourceType.Mixing,
                FromLanguage = from,
                ToLanguage = to,
                SaveingPathName = HistoryManager.Instance.GetRecordingPath(ConfigInstance.CurrentNewMeetingItem),
                CaptureDeviceName = SelectSoundDevice?.DeviceID
            });
        }

        public override void StopPrivate()
        {
            StopTranslation();
        }

        /// <summary>
        /// Stops the engine's session and stores the meeting with its text, once the engine confirms
        /// the stop, so the results the server sends on stop are kept. A stop already under way is
        /// not started again, so the meeting is stored once.
        /// </summary>
        public async Task StopTranslation()
        {
            if (IsTranslateEnd || _stopped != null)
            {
                return;
            }
            EngineStateForUser = SpeechEngineStateEnum.Stopping;
            _stopped = new TaskCompletionSource<bool>();
            await SpeechServiceManager.Instance.StopTranslation();
            await Task.WhenAny(_stopped.Task, Task.Delay(TimeSpan.FromSeconds(10)));
            HistoryProperty item = ConfigInstance.CurrentNewMeetingItem;
            var items = TranscribeDataItems.ToList();
            if (IsTranslation)
            {
                HistoryManager.Instance.StopTranslation(item, ConfigInstance.CurrentSourceLanguage?.ID, ConfigInstance.CurrentTargetLanguage?.ID,
                    items.Select(t => new TranslationProperty { side = SideOf(t), start = t.CurrentItemStartOffset ?? TimeSpan.Zero, end = t.CurrentItemEndOffset ?? TimeSpan.Zero, sourceText = t.SourceText, targetText = t.TargetText }).ToList(),
                    IsSaveFile);
            }
            else
            {
                HistoryManager.Instance.StopTranscription(item, ConfigInstance.CurrentTranscribeLanguage?.ID,
                    items.Select(t => new TranscriptionProperty { side = SideOf(t), start = t.CurrentItemStartOffset ?? TimeSpan.Zero, end = t.CurrentItemEndOffset ?? TimeSpan.Zero, text = t.SourceText }).ToList(),
                    IsSaveFile);
            }
            IsSaveFile = true;
            IsTranslateEnd = true;
            _stopped = null;
            EngineStateForUser = SpeechEngineStateEnum.Ready;
            LoadHistoryEvent?.Invoke(item, IsTranslation ? null : ConfigInstance.CurrentTranscribeLanguage?.ID);
        }

        /// <summary>
        /// A result of a sentence already listed updates that line; a new sentence is added.
        /// </summary>
        protected override void UpdateUIText(TranslateItem translateItem)
        {
            if (string.IsNullOrEmpty(translateItem.SentenceId) || translateItem.CurrentPerson == null)
            {
                return;
            }
            TranslateItem listed = TranscribeDataItems.FirstOrDefault(r => r.SentenceId == translateItem.SentenceId && r.CurrentPerson?.Name == translateItem.CurrentPerson.Name);
            if (listed != null)
            {
                listed.SequenceID = translateItem.SequenceID;
                listed.SourceText = translateItem.SourceText;
                listed.TargetText = translateItem.TargetText;
                listed.CurrentItemEndOffset = translateItem.CurrentItemEndOffset;
                listed.CurrentTime = translateItem.CurrentTime;
                listed.IsCompleted = translateItem.IsCompleted;
            }
            else
            {
                AddItemToList(translateItem);
                listed = translateItem;
            }
            if (listed.CurrentPerson.Name == StringResources.Text_Local)
            {
                CurrentTranscribeItem2 = listed;
            }
            else
            {
                CurrentTranscribeItem = listed;
            }
        }

        /// <summary>
        /// The engine's status: a start, a result, a stop or error, an alarm or the intensity.
        /// </summary>
        private void OnTranslationEvent(object sender, ServiceTranslationEventArgs e)
        {
            if (IsTranslateEnd || !(e.Data is EngineTranslationStatus status))
            {
                return;
            }
            // A failed start carries its code in ErrorCode, the engine's errors carry it as the message.
            string code = string.IsNullOrEmpty(e.ErrorCode) ? e.ErrorMsg : e.ErrorCode;
            switch (status)
            {
                case EngineTranslationStatus.Running:
                    if (string.IsNullOrEmpty(code))
                    {
                        EngineStateForUser = SpeechEngineStateEnum.Started;
                    }
                    else
                    {
                        ProcessErrorInfor(code, e.ErrorMsg);
                    }
                    break;
                case EngineTranslationStatus.Transcribing:
                    RunOnUI(() => ProcessTranscribeData(e));
                    break;
                case EngineTranslationStatus.Stopped:
                    _stopped?.TrySetResult(true);
                    if (string.IsNullOrEmpty(code))
                    {
                        EngineStateForUser = SpeechEngineStateEnum.Ready;
                    }
                    else
                    {
                        ProcessErrorInfor(code, e.ErrorMsg);
                    }
                    break;
                case EngineTranslationStatus.Alarm:
                    RunOnUI(() => ProcessAlarmInformation(code));
                    break;
                case EngineTranslationStatus.Intensity:
                    SoundIntensity = e.SoundIntensity;
                    break;
            }
        }

        private static SpeechSide SideOf(TranslateItem item)
        {
            return item.CurrentPerson?.Name == StringResources.Text_Local ? SpeechSide.Local : SpeechSide.Remote;
        }

        private static void RunOnUI(Action action)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
