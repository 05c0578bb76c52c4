using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// Explicit values keep each placement's number fixed regardless of member order.
    /// </summary>
    public enum Placement
    {
        /// <summary>
        /// Center in Owner Window
        /// </summary>
        CenterOwner = 0,

        /// <summary>
        /// Bottom right of current display.
        /// </summary>
        BottomRightScreen = 1,

        /// <summary>
        /// Specified Coord
        /// </summary>
        Coord = 2,
    }

}
