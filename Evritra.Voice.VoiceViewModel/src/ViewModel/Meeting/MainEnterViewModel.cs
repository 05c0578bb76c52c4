using Evritra.Voice.Common;
using Evritra.Voice.DataModels.UI;
using Evritra.Voice.VoiceViewModel.ViewModel.Transcribe;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Evritra.Voice.VoiceViewModel.ViewModel.Meeting
{
    /// <summary>
    /// The meeting home page: starts a recording, a transcription or a translation (also from the
    /// smart key) and switches the main page to it.
    /// </summary>
    public class MainEnterViewModel : SoundDeviceViewModelBase
    {
        private const string ClassName = nameof(MainEnterViewModel);

        private bool _hasFreeImg;

        /// <summary>
        /// Asks the main window to show a page.
        /// </summary>
        public Action<MainViewType> EnterSpecificView;

        /// <summary>
        /// Selects a banner dot.
        /// </summary>
        public Action<int> UpdateButtonOpacity;

        /// <summary>
        /// Builds the banner dots for a number of banners; true forces a rebuild.
        /// </summary>
        public Action<int, bool> UpdateBanner;

        public MainEnterViewModel()
        {
            StartRecordingCommand = new DelegateCommand(obj => StartRecording());
            StartTransCommand = new DelegateCommand(obj => SmartKeyStartTrans(Convert.ToBoolean(obj)));
            SwitchBannerCommand = new DelegateCommand(obj => UpdateButtonOpacity?.Invoke(Convert.ToInt32(obj)));
        }

        public ICommand StartRecordingCommand { get; }

        /// <summary>
        /// Starts a live transcription, or a translation when its parameter is true.
        /// </summary>
        public ICommand StartTransCommand { get; }

        public ICommand SwitchBannerCommand { get; }

        /// <summary>
        /// The languages of live transcription and translation, shared with the transcription view.
        /// </summary>
        public TranscribeLanguageConfig LanguageConfig
        {
            get { return ViewModelManager.Instance.TranslateViewModelInstance?.ConfigInstance; }
        }

        /// <summary>
        /// Whether a free transcription offer is shown.
        /// </summary>
        public bool HasFreeImg
        {
            get { return _hasFreeImg; }
            set
            {
                _hasFreeImg = value;
                OnPropertyChanged("HasFreeImg");
            }
        }

        public void SmartKeyStartRecord()
        {
            StartRecording();
        }

        /// <summary>
        /// Starts a live transcription, or a translation when translate is true.
        /// </summary>
        public void SmartKeyStartTrans(bool translate = false)
        {
            if (IsBusy())
            {
                return;
            }
            Logger.Instance.Info(ClassName, "SmartKeyStartTrans", "translate=" + translate);
            ViewModelManager.Instance.TranslateViewModelInstance.StartTranslate(translate);
            EnterSpecificView?.Invoke(MainViewType.TranslateView);
        }

        /// <summary>
        /// A long press ends the recording or the live meeting that is running.
        /// </summary>
        public void SmartKeyLongPress()
        {
            if (ViewModelManager.Instance.RecorderViewModelInstance.IsRecording)
            {
                ViewModelManager.Instance.RecorderViewModelInstance.StopRecordingCommand.Execute(null);
            }
            else if (!ViewModelManager.Instance.TranslateViewModelInstance.IsTranslateEnd)
            {
                ViewModelManager.Instance.TranslateViewModelInstance.WillCloseWindow();
            }
        }

        private void StartRecording()
        {
            if (IsBusy())
            {
                return;
            }
            Logger.Instance.Info(ClassName, "StartRecording", "Begin");
            if (ViewModelManager.Instance.RecorderViewModelInstance.StartRecording())
            {
                EnterSpecificView?.Invoke(MainViewType.RecorderView);
            }
        }

        private static bool IsBusy()
        {
            return ViewModelManager.Instance.RecorderViewModelInstance.IsRecording || !ViewModelManager.Instance.TranslateViewModelInstance.IsTranslateEnd;
        }
    }
}
