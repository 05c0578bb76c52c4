namespace Evritra.Voice.MeetingAssistant
{
    /// <summary>
    /// The resource object the records view declares under the key staticResourcesManager.
    /// </summary>
    public class StaticResourcesManager
    {
    }
}
