/*
 * Defines three device rename states with explicit values 0, 1 and 2.
 */
namespace Evritra.Voice.MeetingAssistant.Views.DeviceView
{
    public enum DeviceRenameStatus
    {
        Visible = 0,
        NameCollision = 1,
        Collapse = 2
    }
}
