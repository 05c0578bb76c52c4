/*
 * Declares seven enum values, numbered 0 for X through 6 for XXXX.
 */
namespace Evritra.Voice.MeetingAssistant.Controls
{
    public enum Speed
    {
        X,
        Xx,
        XX,
        XXx,
        XXX,
        XXXx,
        XXXX
    }
}
