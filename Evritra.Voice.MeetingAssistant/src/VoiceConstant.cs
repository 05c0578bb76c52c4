namespace Evritra.Voice.MeetingAssistant
{
    /// <summary>
    /// Names the tray buttons can be set to (the values of the QuickStart settings, ConfigStrings.Value_Setting_*).
    /// </summary>
    public static class VoiceConstant
    {
        public enum Setting_TryToStart
        {
            Menu,
            AiSubtitle,
            TranscribeEdit,
            VoiceToText,
            StartTranslating
        }
    }
}
