using Evritra.Voice.AIMeetingManagerEngine;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels.UI;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Evritra.Voice.VoiceViewModel.ViewModel.Meeting
{
    /// <summary>
    /// Recording a meeting: the engine's recorder writes the audio of a new record, which the
    /// records store keeps when the recording stops.
    /// </summary>
    public class RecorderViewModel : SoundDeviceViewModelBase
    {
        private const string ClassName = nameof(RecorderViewModel);

        private HistoryProperty _currentMeeting;
        private bool _isRecording;
        private string _recordName;
        private string _recordedTime;
        private bool _displayFolderNameErrControl;
        private double _horizontalAdjust;
        private IList<string> _recordsLocationList = new List<string>();
        private System.Collections.IList _voiceLineList;

        public Action<RecordSessionStatus> SessionStatusChanged;

        /// <summary>
        /// Resets the waveform; false also detaches it from the recorder.
        /// </summary>
        public Action<bool> ResetAudioEvent;

        public RecorderViewModel()
        {
            StopRecordingCommand = new DelegateCommand(StopRecording);
        }

        /// <summary>
        /// Stops the recording after the user agrees. With true (leaving the page) it only stops
        /// the recorder and sets IsRecordQuit, and the page stores the record; otherwise the record
        /// is stored here.
        /// </summary>
        public ICommand StopRecordingCommand { get; }

        /// <summary>
        /// Made on first use, so that this view model also loads where WPF's Line is missing (the
        /// tests under Mono).
        /// </summary>
        public List<Line> VoiceLineList => (List<Line>)(_voiceLineList ?? (_voiceLineList = new List<Line>()));

        public DateTime RecordDuration { get; set; }

        public bool IsRecordQuit { get; private set; }

        public bool IsRecording
        {
            get { return _isRecording; }
            private set
            {
                _isRecording = value;
                OnPropertyChanged("IsRecording");
            }
        }

        public string RecordName
        {
            get { return _recordName; }
            set
            {
                _recordName = value;
                OnPropertyChanged("RecordName");
            }
        }

        public string RecordedTime
        {
            get { return _recordedTime; }
            set
            {
                _recordedTime = value;
                OnPropertyChanged("RecordedTime");
            }
        }

        public bool DisplayFolderNameErrControl
        {
            get { return _displayFolderNameErrControl; }
            set
            {
                _displayFolderNameErrControl = value;
                OnPropertyChanged("DisplayFolderNameErrControl");
            }
        }

        public double HorizontalAdjust
        {
            get { return _horizontalAdjust; }
            set
            {
                _horizontalAdjust = value;
                OnPropertyChanged("HorizontalAdjust");
            }
        }

        /// <summary>
        /// The records root, then the folders a record can be moved to.
        /// </summary>
        public IList<string> RecordsLocationList
        {
            get { return _recordsLocationList; }
            set
            {
                _recordsLocationList = value;
                OnPropertyChanged("RecordsLocationList");
            }
        }

        public HistoryProperty GetCurrentMeeting()
        {
            return _currentMeeting;
        }

        /// <summary>
        /// Creates the record and starts the recorder on it; false, with the record deleted again,
        /// when the recorder does not start.
        /// </summary>
        public bool StartRecording()
        {
            HistoryProperty item = HistoryManager.Instance.CreateMeeting(MeetingType.Recording);
            string path = HistoryManager.Instance.GetRecordingPath(item);
            if (!VoiceRecorder.Instance.StartRecord(InputSourceType.Mixing, path, SelectSoundDevice?.DeviceID, null))
            {
                Logger.Instance.Error(ClassName, "StartRecording", "The recorder did not start on " + path);
                HistoryListUtility.OnGoingItem = null;
                HistoryManager.Instance.MeetingDelete(item);
                return false;
            }
            _currentMeeting = item;
            RecordName = item.Name;
            Reset();
            ResetCreateFolder();
            IsRecording = true;
            SessionStatusChanged?.Invoke(RecordSessionStatus.Start);
            return true;
        }

        /// <summary>
        /// Clears the time and the waveform; the current record stays for the store.
        /// </summary>
        public void Reset()
        {
            IsRecordQuit = false;
            RecordDuration = DateTime.MinValue;
            RecordedTime = RecordDuration.ToString("HH:mm:ss");
            ResetAudioView();
        }

        public void ResetAudioView()
        {
            ResetAudioEvent?.Invoke(true);
        }

        public void ResetCreateFolder()
        {
            RecordsLocationList = RecordsViewModel.GetRecordsLocationList();
        }

        private void StopRecording(object parameter)
        {
            if (!IsRecording)
            {
                return;
            }
            bool? answer = ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs
            {
                ToView = ViewType.MessageDialog,
                FromView = ViewType.RecorderView,
                Title = StringResources.Dialog_Confirm_Title,
                MainMessage = StringResources.RecordStopPrompt,
                MessageDialogType = Dialog_Type.Confirm,
                YesBtn_Text = StringResources.Dialog_Yes,
                NoBtn_Text = StringResources.Dialog_No,
                Data = false
            });
            if (answer != true && ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                IsRecordQuit = false;
                return;
            }
            VoiceRecorder.Instance.StopRecord();
            IsRecording = false;
            SessionStatusChanged?.Invoke(RecordSessionStatus.End);
            Logger.Instance.Info(ClassName, "StopRecording", "Stopped " + _currentMeeting?.Name);
            if (parameter is bool quit && quit)
            {
                IsRecordQuit = true;
                return;
            }
            HistoryManager.Instance.StopRecording(_currentMeeting);
            Reset();
            ViewModelManager.Instance.RecordsViewModelInstance?.RefreshHistoryList();
            ViewModelManager.Instance.MainEnterViewModelInstance?.EnterSpecificView?.Invoke(MainViewType.MainEnterView);
        }
    }
}
