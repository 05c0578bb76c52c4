/*
 * Callback taking one untyped object and returning nothing.
 */
namespace Evritra.Voice.VoiceViewModel.TranscribeMain
{
    public delegate void SaveMeetingDelegate(object obj);
}
