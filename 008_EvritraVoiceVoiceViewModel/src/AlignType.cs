namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// Horizontal alignment, such as for a message bubble.
    /// </summary>
    public enum AlignType
    {
        /// <summary>
        /// Left
        /// </summary>
        Left,

        /// <summary>
        /// Right
        /// </summary>
        Right
    }

    /// <summary>
    /// Which history view is open.
    /// </summary>
    public enum PlayBackView
    {
        RecordPlayBackView,

        /// <summary>
        /// View History Transcribing Window
        /// </summary>
        TranscribingView,

        /// <summary>
        /// View History Translate Window
        /// </summary>
        TranscirbePlayBackView,
        
        /// <summary>
        /// View History Live Transcribe Window
        /// </summary>
        RecordView,
    }
}
