/*
 * Three themes; Light is 0, the default.
 */
namespace Evritra.Voice.VoiceViewModel
{
    public enum ThemeType
    {
        Light,
        Dark,
        HighConstrast
    }
}
