/*
 * Base for view models that raises PropertyChanged, defaulting the name to the calling member, and
 * keeps the event field out of binary serialization.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Evritra.Voice.VoiceViewModel
{
    [DataContract]
    [System.Serializable]
    public class ViewModelBase : INotifyPropertyChanged
    {
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
