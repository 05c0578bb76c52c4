using Evritra.Voice.Common;
using Evritra.Voice.DataModels.UI;
using System;
using System.Collections.ObjectModel;

namespace Evritra.Voice.VoiceViewModel.ViewModel.Setting
{
    /// <summary>
    /// The settings the main window and the device views read: what the tray buttons and the
    /// meeting device's key start, the update and feedback badges, and the input devices.
    /// </summary>
    public class SettingViewModel : ViewModelBase
    {
        private const string ClassName = nameof(SettingViewModel);

        private Tuple<string, string> _currentStartItem;
        private Tuple<string, string> _currentStartItem_RightBtn;
        private bool _hasNewUpdatePackage;
        private bool _hasUnReadedMessage;
        private ObservableCollection<SoundDevice> _inputSoundDeviceList = new ObservableCollection<SoundDevice>();
        private SoundDevice _currentWorkingInputDevice;
        private bool _isCurrentMeetingDevice;

        /// <summary>
        /// What the tray icon's left button starts (Item1 as stored, e.g. "Menu" or "AiSubtitle");
        /// a change rebuilds the tray tooltip.
        /// </summary>
        public Tuple<string, string> CurrentStartItem
        {
            get { return _currentStartItem; }
            set
            {
                _currentStartItem = value;
                OnPropertyChanged("CurrentStartItem");
                ViewModelManager.Instance.HandleLeftBtnStartItemChangedEvent(value?.Item1);
            }
        }

        /// <summary>
        /// What the tray icon's right button starts.
        /// </summary>
        public Tuple<string, string> CurrentStartItem_RightBtn
        {
            get { return _currentStartItem_RightBtn; }
            set
            {
                _currentStartItem_RightBtn = value;
                OnPropertyChanged("CurrentStartItem_RightBtn");
                ViewModelManager.Instance.HandleRightBtnStartItemChangedEvent(value?.Item1);
            }
        }

        /// <summary>
        /// What the meeting device's key opens: the same start item as the tray's left button.
        /// </summary>
        public Tuple<string, string> HIKey
        {
            get { return CurrentStartItem; }
        }

        public bool HasNewUpdatePackage
        {
            get { return _hasNewUpdatePackage; }
            set
            {
                _hasNewUpdatePackage = value;
                OnPropertyChanged("HasNewUpdatePackage");
            }
        }

        public bool HasUnReadedMessage
        {
            get { return _hasUnReadedMessage; }
            set
            {
                _hasUnReadedMessage = value;
                OnPropertyChanged("HasUnReadedMessage");
            }
        }

        public ObservableCollection<SoundDevice> InputSoundDeviceList
        {
            get { return _inputSoundDeviceList; }
            set
            {
                _inputSoundDeviceList = value;
                OnPropertyChanged("InputSoundDeviceList");
            }
        }

        public SoundDevice CurrentWorkingInputDevice
        {
            get { return _currentWorkingInputDevice; }
            set
            {
                _currentWorkingInputDevice = value;
                OnPropertyChanged("CurrentWorkingInputDevice");
            }
        }

        /// <summary>
        /// Whether the working input device is a meeting device.
        /// </summary>
        public bool IsCurrentMeetingDevice
        {
            get { return _isCurrentMeetingDevice; }
            set
            {
                _isCurrentMeetingDevice = value;
                OnPropertyChanged("IsCurrentMeetingDevice");
            }
        }

        public void LoadSettingsFromConfig()
        {
            Logger.Instance.Info(ClassName, "LoadSettingsFromConfig", "Begin");
            UpdateBasicSettings();
        }

        /// <summary>
        /// Reads the start items from the setting section; "Menu" where none is stored.
        /// </summary>
        public void UpdateBasicSettings()
        {
            CurrentStartItem = ReadStartItem(ConfigStrings.Key_Setting_QuickStart);
            CurrentStartItem_RightBtn = ReadStartItem(ConfigStrings.Key_Setting_QuickStart_RightBtn);
        }

        private static Tuple<string, string> ReadStartItem(string key)
        {
            string value = ClientConfigManager.Instance.Read(ConfigStrings.SettingSection, key, ConfigStrings.Value_Setting_Menu);
            return Tuple.Create(string.IsNullOrEmpty(value) ? ConfigStrings.Value_Setting_Menu : value, key);
        }
    }
}
