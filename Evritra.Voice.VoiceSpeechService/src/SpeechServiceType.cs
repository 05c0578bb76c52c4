/*
 * Speech service kinds; None is 0, the enum's default value.
 */
namespace Evritra.Voice.VoiceSpeechService
{
    public enum SpeechServiceType
    {
        None = 0,
        Microsoft = 1,
        LCUI = 2,
    }
}
