namespace Evritra.Voice.VoiceEngine
{
    /// <summary>
    /// Steps of an offline transcription in their order (the progress compares them). The history
    /// and the views name the two ends Completed/TranscriptionDone/FinishRefining and
    /// FailToTranscription/InProgressWithError.
    /// </summary>
    public enum TranscriptionStatus
    {
        GettingReady,
        GettingAudio,
        UploadingAudio1,
        UploadingAudio2,
        Transcribing,
        TranscribeFinished,
        Failed,
        Completed = TranscribeFinished,
        TranscriptionDone = TranscribeFinished,
        FinishRefining = TranscribeFinished,
        FailToTranscription = Failed,
        InProgressWithError = Failed,
    }
}
