using System.Collections.ObjectModel;
using Evritra.Voice.DataModels.UI;

namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// The microphone list and the selected microphone of the views that start a recording or a
    /// live meeting (home, recorder, transcription); ViewModelManager hands each of them the same list.
    /// </summary>
    public class SoundDeviceViewModelBase : VoiceViewModelBase
    {
        private ObservableCollection<SoundDevice> _soundDeviceList = new ObservableCollection<SoundDevice>();
        private SoundDevice _selectSoundDevice;

        public ObservableCollection<SoundDevice> SoundDeviceList
        {
            get { return _soundDeviceList; }
            set
            {
                _soundDeviceList = value;
                OnPropertyChanged("SoundDeviceList");
            }
        }

        public SoundDevice SelectSoundDevice
        {
            get { return _selectSoundDevice; }
            set
            {
                _selectSoundDevice = value;
                OnPropertyChanged("SelectSoundDevice");
            }
        }

        public void UpdateSoundDeviceList(ObservableCollection<SoundDevice> devList, SoundDevice dev)
        {
            SoundDeviceList = devList;
            SelectSoundDevice = dev;
        }

        public void UpdateSelectDeviceIndex(int index)
        {
            if (index >= 0 && index < SoundDeviceList.Count)
            {
                SelectSoundDevice = SoundDeviceList[index];
            }
        }
    }
}
