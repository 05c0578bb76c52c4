/*
 * Audio input modes as bit flags; AUDIO_INPUT_BOTH sets the wave-in and speech-mode bits, giving
 * value 3.
 */
namespace Evritra.Voice.VoiceSpeechService
{
    public enum AudioInputMode
    {
        AUDIO_INPUT_NONE = 0,
        AUDIO_INPUT_WAVEIN = (1 << 0),
        AUDIO_INPUT_SPEECHMODE = (1 << 1),
        AUDIO_INPUT_BOTH = AUDIO_INPUT_WAVEIN | AUDIO_INPUT_SPEECHMODE,
    }
}
