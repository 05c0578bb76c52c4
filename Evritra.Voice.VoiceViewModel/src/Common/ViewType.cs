namespace Evritra.Voice.VoiceViewModel.Common
{
    /// <summary>
    /// The transcription window a balance prompt is shown over.
    /// </summary>
    public enum ViewType
    {
        TranslateMainview,
        TranslateSubtitle
    }
}
