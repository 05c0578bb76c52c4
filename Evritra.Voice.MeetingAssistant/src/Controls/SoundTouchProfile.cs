namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// How VarispeedProvider drives SoundTouch: UseTempo changes speed and keeps the pitch (else
    /// speed and pitch change together); UseAntiAliasing turns on the pitch transposer's
    /// anti-alias filter.
    /// </summary>
    public class SoundTouchProfile
    {
        public SoundTouchProfile(bool useTempo, bool useAntiAliasing)
        {
            UseTempo = useTempo;
            UseAntiAliasing = useAntiAliasing;
        }

        public bool UseTempo { get; }

        public bool UseAntiAliasing { get; }
    }
}
