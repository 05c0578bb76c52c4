using System;

namespace Evritra.Voice.VoiceViewModel.ViewModel.TranscribeMain
{
    /// <summary>
    /// A speaker of a live transcription: the engine's dialog id and speaker id, and the name shown.
    /// Serializable because history lines store it.
    /// </summary>
    [Serializable]
    public class Speaker : ViewModelBase
    {
        private string _name;

        public string DislogId { get; set; }

        public string Id { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
    }
}
