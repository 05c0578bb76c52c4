/*
 * Holds the languages and subtitle text settings of live sessions. The offered language lists are
 * read from the speech service's capability info on every access, and are empty when it has none.
 * Each chosen language is looked up from the client configuration on its first read and then kept
 * in its field; the language setters only change that field and notify, and never write the
 * configuration. Font sizes and colours have no fields: every get reads the configuration and
 * every set writes it, so the stored value is the only copy.
 */
using Evritra.Voice.Common;
using Evritra.Voice.VoiceSpeechService;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Voice.VoiceViewModel.ViewModel.Transcribe
{
    /// <summary>
    /// The languages and text settings of live transcription and translation: the languages come
    /// from the speech server's capabilities, the choices and font settings are kept in the client
    /// configuration.
    /// </summary>
    public class TranscribeLanguageConfig : ViewModelBase
    {
        /// <summary>
        /// Used when the stored size is missing or is not an integer.
        /// </summary>
        private const int DefaultFontSize = 16;

        private LanguagesConfigItem _currentTranscribeLanguage;
        private LanguagesConfigItem _currentSourceLanguage;
        private LanguagesConfigItem _currentTargetLanguage;

        /// <summary>
        /// The record of the live session that is running or ran last.
        /// </summary>
        public HistoryProperty CurrentNewMeetingItem { get; set; }

        public IEnumerable<LanguagesConfigItem> SupportedSourceLanguages
        {
            get { return SpeechServiceManager.Instance.LanguageCapabilityInfo?.FromLanguages ?? new List<LanguagesConfigItem>(); }
        }

        public IEnumerable<LanguagesConfigItem> SupportedTargetLanguages
        {
            get { return SpeechServiceManager.Instance.LanguageCapabilityInfo?.ToLanguages ?? new List<LanguagesConfigItem>(); }
        }

        public LanguagesConfigItem CurrentTranscribeLanguage
        {
            // Resolved lazily on first read; if no languages are offered the result is null and
            // the next read tries again. It draws on the same source list as CurrentSourceLanguage
            // but uses its own key, so the two choices can differ.
            get { return _currentTranscribeLanguage ?? (_currentTranscribeLanguage = FindSaved(SupportedSourceLanguages, ConfigStrings.Key_Transfer_SourceLanguage)); }
            set
            {
                _currentTranscribeLanguage = value;
                OnPropertyChanged("CurrentTranscribeLanguage");
            }
        }

        public LanguagesConfigItem CurrentSourceLanguage
        {
            get { return _currentSourceLanguage ?? (_currentSourceLanguage = FindSaved(SupportedSourceLanguages, ConfigStrings.Key_FromLanguage)); }
            set
            {
                _currentSourceLanguage = value;
                OnPropertyChanged("CurrentSourceLanguage");
            }
        }

        public LanguagesConfigItem CurrentTargetLanguage
        {
            get { return _currentTargetLanguage ?? (_currentTargetLanguage = FindSaved(SupportedTargetLanguages, ConfigStrings.Key_ToLanguage)); }
            set
            {
                _currentTargetLanguage = value;
                OnPropertyChanged("CurrentTargetLanguage");
            }
        }

        public int TranslateFontSize
        {
            // Read from the translator section on each access, so a stored value of "abc" gives
            // 16; no range is checked, and a stored 0 or negative number is returned as it is.
            get { return ReadInt(ConfigStrings.Key_FontSize); }
            set
            {
                // Writes before notifying, so a binding that reads the property again on the
                // notification already gets the new size.
                SaveSpecificConfig(ConfigStrings.TranslatorSection, ConfigStrings.Key_FontSize, value.ToString());
                OnPropertyChanged("TranslateFontSize");
            }
        }

        public int TranslatingFontSize
        {
            get { return ReadInt(ConfigStrings.Key_FontSize_Translating); }
            set
            {
                SaveSpecificConfig(ConfigStrings.TranslatorSection, ConfigStrings.Key_FontSize_Translating, value.ToString());
                OnPropertyChanged("TranslatingFontSize");
            }
        }

        public E_SubtileFontColor SubtitleFontColor
        {
            get { return ReadColor(ConfigStrings.Key_Subtitle_FontColor); }
            set
            {
                SaveSpecificConfig(ConfigStrings.SubtitleSection, ConfigStrings.Key_Subtitle_FontColor, value.ToString());
                OnPropertyChanged("SubtitleFontColor");
            }
        }

        public E_SubtileFontColor TargetSubtitleFontColor
        {
            get { return ReadColor(ConfigStrings.Key_Subtitle_TargetFontColor); }
            set
            {
                SaveSpecificConfig(ConfigStrings.SubtitleSection, ConfigStrings.Key_Subtitle_TargetFontColor, value.ToString());
                OnPropertyChanged("TargetSubtitleFontColor");
            }
        }

        public void SaveSpecificConfig(string section, string key, string value)
        {
            ClientConfigManager.Instance.Write(section, key, value);
        }

        /// <summary>
        /// The language saved under the key in the translator section, else the first offered.
        /// </summary>
        private static LanguagesConfigItem FindSaved(IEnumerable<LanguagesConfigItem> languages, string key)
        {
            string id = ClientConfigManager.Instance.Read(ConfigStrings.TranslatorSection, key);
            // The saved ID is matched against the offered list; if nothing is saved, or the saved
            // language is no longer offered, the first offered language is used, and an empty list
            // gives null.
            return languages.FirstOrDefault(l => l.ID == id) ?? languages.FirstOrDefault();
        }

        private static E_SubtileFontColor ReadColor(string key)
        {
            E_SubtileFontColor color;
            // Enum.TryParse also accepts a numeric string, which yields that number even when no
            // enum member has it; any other unparseable text gives BlueSky.
            return System.Enum.TryParse(ClientConfigManager.Instance.Read(ConfigStrings.SubtitleSection, key), out color) ? color : E_SubtileFontColor.BlueSky;
        }

        private static int ReadInt(string key)
        {
            int size;
            // Same missing-or-invalid fallback as ReadColor, but both sizes are read from the
            // translator section rather than the subtitle section.
            return int.TryParse(ClientConfigManager.Instance.Read(ConfigStrings.TranslatorSection, key), out size) ? size : DefaultFontSize;
        }
    }
}
