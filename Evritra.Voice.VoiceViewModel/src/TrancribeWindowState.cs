/*
 * Window states numbered from None, 0, in declaration order.
 */
namespace Evritra.Voice.VoiceViewModel
{
    public enum TrancribeWindowState
    {
        None,
        NormalConfig,
        NormalTranlating,
        NormalHistoryEdit,
        Subtitle,
        ToTopWindowState
    }
}
