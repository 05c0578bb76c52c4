/*
 * Two parallel three-value enums, numbered 0 to 2 in declaration order.
 */
namespace Evritra.Voice.VoiceViewModel
{
    public enum Enum_DisplayComposing
    {
        SourceText,
        TargetText,
        BilingualText
    }

    public enum TranslateDisplayMode
    {
        Single_Source,
        Single_Target,
        Both
    }
}
