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

        /// <summary>
        /// Purchase prompt shown in place of the history view
        /// </summary>
        Purchase,

        // Other names the playback view uses for the members above.
        BasicView = RecordPlayBackView,
        TranscribeView = TranscribingView,
        Translate = TranscirbePlayBackView,
    }
}
