using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceEngine
{
    public enum EngineTranslationStatus
    {
        Stopped,
        Running,
        Transcribing,
        Alarm,
        Intensity,
    }

    /// <summary>
    /// The content of a Translation_EngineStatus message: the state, a result, an error or the
    /// sound intensity.
    /// </summary>
    public class TranslationStatusContent
    {
        public EngineTranslationStatus Status { get; set; }
        public string ErrorMsg { get; set; }
        public string ErrorCode { get; set; }
        public TranslationItem Data { get; set; }
        public int Intensity { get; set; }
    }
}
