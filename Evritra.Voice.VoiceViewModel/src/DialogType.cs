namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// State of a recording session.
    /// </summary>
    public enum RecordSessionStatus
    {
        Start,
        End,
        Pause,
        Idle
    }
    /// <summary>
    /// Where a window opens relative to the floating ball.
    /// </summary>
    public enum PositionRelativeToBall
    {
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft
    }
    /// <summary>
    /// Kinds of dialog; the UI picks content and buttons by this value.
    /// </summary>
    public enum Dialog_Type
    {
        /// <summary>
        /// Confirm
        /// </summary>
        Confirm,

        /// <summary>
        /// Error
        /// </summary>
        Error,

        /// <summary>
        /// Warning
        /// </summary>
        Warning,

        /// <summary>
        /// Balance Alarm Reminder,
        /// </summary>
        BalanceAlarmReminder,

        /// <summary>
        /// Reconnection
        /// </summary>
        Reconnection,

        /// <summary>
        /// Balance Alarm Reminder for Offline,
        /// </summary>
        BalanceAlarmReminderForOffline,

        /// <summary>
        /// Tip when mode related with online translation connects to server
        /// </summary>
        Connection,

        /// <summary>
        /// Tip window when app translates across language group 
        /// </summary>
        Translate_LangGap,

        /// <summary>
        /// Tip window for operation that needs some time
        /// </summary>
        Waitting,

        /// <summary>
        /// Client Restart
        /// </summary>
        ClientRestart,

        /// <summary>
        /// Upgrade prompt for the UWP package.
        /// </summary>
        UWPUpgrade,

        /// <summary>
        /// Prompt to save edits in the editor.
        /// </summary>
        EditorSave,

        /// <summary>
        /// Dialog with a single button
        /// </summary>
        ONLY_ONE_BUTTON,

        // Other name the views use for the member above.
        NormalDialog = Confirm
    }
}
