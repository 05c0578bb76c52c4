/*
 * Event codes raised to the main window. The aliases at the end reuse existing values and add no
 * new events.
 */
namespace Evritra.Voice.VoiceViewModel.Model
{
    public enum MainWindowEventType
    {
        CloseClient,
        ShowOOBE,
        ShowOOBEFromSettings,
        ShowNotifyIconContextMenu,
        ShowNotifyIcon,
        ChangeNotifyIcon,
        ChangeNotifyIconContentxMenu,
        ChangeNotifyIconTextLeftBtn,
        ChangeNotifyIconTextRightBtn,
        UWPAutoUpdateSettingChanged,
        UWPUpdateCheckManually,
        Win32AutoUpdateSettingChanged,
        Win32UpdateCheckManually,
        HasNewUpdatePackage,
        ShowSavedFileDirectory,
        ReplayMainWindow,
        RescanDevice,
        OpenSelectedLanguageFolder,
        AddDicSucceed,

        // The main window's names for the members above.
        InitTrayIcon = ShowNotifyIcon,
        /// <summary>
        /// MinimizeToSystemTray shares CloseClient's value 0, so a handler cannot tell the two
        /// apart; any switch needs one case for both.
        /// </summary>
        MinimizeToSystemTray = CloseClient,
        ChangeTrayIcon = ChangeNotifyIcon,
        ChangeTrayIconTextLeftBtn = ChangeNotifyIconTextLeftBtn,
        ChangeTrayIconTextRightBtn = ChangeNotifyIconTextRightBtn,
        ChangeNotifyIconMenuText = ChangeNotifyIconContentxMenu,
        UpgradeAutoCheck = Win32AutoUpdateSettingChanged,
        CheckForUpdateFromSetting = Win32UpdateCheckManually,
        /// <summary>
        /// HasUnreadMessageChanged and HasNewUpdatePackage are the same value, so one handler
        /// serves both.
        /// </summary>
        HasUnreadMessageChanged = HasNewUpdatePackage,
        ExportFile = ShowSavedFileDirectory
    }
}
