/*
 * Defines four prompt kinds with explicit values 0 to 3.
 */
namespace Evritra.Voice.MeetingAssistant.Views
{
    public enum PromptType
    {
        NewMessage_Point = 0,
        NewMessage_Num = 1,
        NewFeature_New = 2,
        NewFeature_Point = 3
    }
}
