/*
 * Holds the text and audio file names and paths of one translator history record, plus whether
 * voice is supported.
 */
namespace Evritra.Voice.VoiceViewModel.Model.Translator
{
    public class TranslatorHistoryRecordItem
    {
        public string TextName { get; set; }

        public string TextNamePath { get; set; }

        public string AudioName { get; set; }

        public string AudioNamePath { get; set; }

        public bool IsSupportVoice { get; set; }
    }
}
