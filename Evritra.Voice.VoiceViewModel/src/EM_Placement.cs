/*
 * Six placement options, numbered 0 to 5 by declaration order.
 */
namespace Evritra.Voice.VoiceViewModel
{
    public enum EM_Placement
    {
        Screen,
        Ball,
        VoicePanel,
        BottomRightScreen,
        Coord,
        CenterOwner
    }
}
