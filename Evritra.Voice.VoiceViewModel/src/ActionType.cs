namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// Explicit values keep each action's number fixed if members are reordered.
    /// </summary>
    public enum ActionType
    {
        LoadAudio = 0,
        
        LoadTrans = 1,
        
        OfflineTrans = 2,

        // Other names the views use for the members above.
        Play = LoadAudio,
        COMMON_RECORD = LoadAudio,
        Rename = LoadTrans,
        CORRECTION = LoadTrans,
        Transcribe = OfflineTrans,
    }
}
