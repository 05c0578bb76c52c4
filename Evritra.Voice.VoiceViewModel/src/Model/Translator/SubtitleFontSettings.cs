/*
 * Holds the subtitle font size and colour as data-contract members that raise change
 * notifications. Each setter stores the new value, writes its string form to the client
 * configuration under the "setting" section, and then notifies listeners, so every assignment is
 * persisted before bound views see it.
 */
using Evritra.Voice.Common;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Evritra.Voice.VoiceViewModel.Model.Translator
{
    [DataContract]
    public class SubtitleFontSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // Reading the event once and checking it for null means that, with no subscribers,
            // nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Starts at 40 until a value is assigned.
        /// </summary>
        private double _subtitle_FontSize = 40;
        [DataMember]
        public double Subtitle_FontSize
        {
            get
            {
                return _subtitle_FontSize;
            }
            set
            {
                _subtitle_FontSize = value;
                // The configuration write comes before the notification, so a listener that reads
                // the stored setting sees the new value.
                ClientConfigManager.Instance.Write("setting", "Subtitle_FontSize", value.ToString(), false);
                OnPropertyChanged("Subtitle_FontSize");
            }

        }

        /// <summary>
        /// Starts at BlueSky until a value is assigned.
        /// </summary>
        private E_SubtileFontColor _subtitle_FontColor = E_SubtileFontColor.BlueSky;
        [DataMember]
        public E_SubtileFontColor Subtitle_FontColor
        {
            get
            {
                return _subtitle_FontColor;
            }
            set
            {
                _subtitle_FontColor = value;
                ClientConfigManager.Instance.Write("setting", "Subtitle_FontColor", value.ToString(), false);
                OnPropertyChanged("Subtitle_FontColor");
            }
        }
    }
}
