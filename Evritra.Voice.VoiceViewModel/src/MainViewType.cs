namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// Page shown in the main window.
    /// </summary>
    public enum MainViewType
    {
        None,
        
        /// <summary>            
        /// MainEnterView
        /// </summary>
        MainEnterView,

        /// <summary>            
        /// RecordingView
        /// </summary>
        RecordingView,

        /// <summary>            
        /// TranslatingView
        /// </summary>
        TranslatingView,

        /// <summary>            
        /// RecordsView
        /// </summary>
        RecordsView,

        /// <summary>            
        /// DeviceView
        /// </summary>
        DeviceView,

        /// <summary>            
        /// PersonalView
        /// </summary>
        PersonalView,

        /// <summary>            
        /// SettingView
        /// </summary>
        SettingView,
        
        /// <summary>            
        /// TranslatePlayBackView
        /// </summary>
        TranslatePlayBackView,
        
        /// <summary>            
        /// RecordPlayBackView
        /// </summary>
        RecordPlayBackView,

        /// <summary>
        /// Task: the main enter view, starting a recording at once
        /// </summary>
        Task,

        // Other names the views use for the members above.
        RecorderView = RecordingView,
        TranslateView = TranslatingView,
        HistoryListView = RecordsView,
        PlaybackView = TranslatePlayBackView,
        MeetingViewType = MainEnterView
    }


}
