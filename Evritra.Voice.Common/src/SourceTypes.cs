namespace Evritra.Voice.Common
{
    /// <summary>
    /// The audio a recording or a transcription takes: both sides mixed, the microphone, or the
    /// speaker (loopback). InputSource and OutputSource are the engine's names for Mic and Speaker.
    /// </summary>
    public enum VoiceSourceType
    {
        Mixing,
        Mic,
        InputSource = Mic,
        Speaker,
        OutputSource = Speaker,
        Other,
    }

    public enum InputSourceType
    {
        Mixing,
        Mic,
        Speaker,
    }

    public enum SpeechServiceEventType
    {
    }

    public enum SpeechServiceStatus
    {
    }

    public enum AudioSessionState
    {
        AudioSessionStateInactive,
        AudioSessionStateActive,
        AudioSessionStateExpired,
    }
}
