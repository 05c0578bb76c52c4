/*
 * Three note editor item kinds; All is 0.
 */
namespace Evritra.Voice.VoiceViewModel.Model.NoteEditor
{
    public enum NoteEditorInfoItemType
    {
        All,
        Translator,
        Subtitle
    }
}
