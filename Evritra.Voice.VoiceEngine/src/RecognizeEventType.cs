namespace Evritra.Voice.VoiceEngine
{
    /// <summary>
    /// Events of a speech session that VsiClient raises through VsiEventHandle.
    /// </summary>
    public enum RecognizeEventType
    {
        transcribe_start,
        transcribe_data,
        transcribe_stop,
        transcribe_error,
        transcribe_alarm,
        sound_intensity,
        device_unavailable,
    }

    /// <summary>
    /// message carries the result JSON or the error cause; value is the session parameter or the
    /// sound intensity.
    /// </summary>
    public delegate void VsiEventHandle(RecognizeEventType evt, string message, int value);

    /// <summary>
    /// What the receive loop does after a server message.
    /// </summary>
    public enum ReveMessageType
    {
        Continue,
        Exit,
        Reconnect,
    }

    /// <summary>
    /// Translation sends TranslateVoice, Transcription sends Transcribe with the source as target.
    /// </summary>
    public enum EngineType
    {
        Translation,
        Transcription,
    }
}
