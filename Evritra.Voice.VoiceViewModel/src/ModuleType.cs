namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// Working mode of the translator.
    /// </summary>
    public enum TranslateMode
    {

        Translate,
        Subtitle,
        VoiceToText,

    }

    /// <summary>
    /// Why a red-circle badge is shown; Both means an upgrade and unread feedback at once.
    /// </summary>
    public enum RedCirclePrompt_Source
    {
        /// <summary>
        /// No red circle prompting
        /// </summary>
        None,

        HasUpgrade,

        HasUnreadedFeedbackMsg,

        Both,

        // The main window's names for the members above, used as bit flags (Both = both bits).
        OutsideWindow = HasUpgrade,
        FeedbackWindow = HasUnreadedFeedbackMsg
    }
    /// <summary>
    /// Settings that can be toggled individually.
    /// </summary>
    public enum SettingItems
    {
        AutoStart
    }

    /// <summary>
    /// State of a transcription session.
    /// </summary>
    public enum  TranscrribeSessionStatus
    {
        Start,
        End,
        Pause
    }

    /// <summary>
    /// State shown by the floating point.
    /// </summary>
    public enum FloatPointStatus
    {
        Standby,
        Listening,
        Processing
    }
}
