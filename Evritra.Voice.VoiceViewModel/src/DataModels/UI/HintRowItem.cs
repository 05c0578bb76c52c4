namespace Evritra.Voice.DataModels.UI
{
    /// <summary>
    /// A hint row that the view model manager hands on to the window through WindowHintEvent.
    /// </summary>
    public class HintRowItem
    {
    }
}
