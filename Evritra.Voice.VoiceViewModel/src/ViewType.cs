namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// Identifies each window or view the app opens; values are implicit, so members are numbered
    /// by order.
    /// </summary>
    public enum ViewType
    {
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// Setting View
        /// </summary>
        SettingView,

        /// <summary>
        /// Translator View
        /// </summary>        
        Translator,

        /// <summary>
        /// MessageDialog
        /// </summary>
        MessageDialog,

        /// <summary>
        /// CustomToast
        /// </summary>
        CustomToast,

        /// <summary>
        /// Individual Center
        /// </summary>
        IndividualCenter,

        /// <summary>
        /// Account View
        /// </summary>
        Translator_Account,

        /// <summary>
        /// Subtitle
        /// </summary>
        Subtitle,

        /// <summary>
        /// Feedback
        /// </summary>
        Feedback,

        /// <summary>
        /// CustomDialog
        /// </summary>
        CustomDialog,


        /// <summary>
        /// MainSetting
        /// </summary>
        MainSetting,

        /// <summary>
        /// AssistSetting
        /// </summary>
        AssistSetting,

        /// <summary>
        /// TVSSetting
        /// </summary>
        TVSSetting,

        /// <summary>
        /// AccountInfo View
        /// </summary>
        AccountInfo,

        /// <summary>
        /// Menu
        /// </summary>
        Menu,


        /// <summary>
        /// SourceLibrary
        /// </summary>
        SourceLibrary,

        /// <summary>
        /// ActivationCode
        /// </summary>
        ActivationCode,

        /// <summary>
        /// SoundSetting
        /// </summary>
        SoundSetting,

        /// <summary>
        /// RatingPrompt
        /// </summary>
        RatingPrompt,

        /// <summary>
        /// OpenOOBEConfirm
        /// </summary>
        OpenOOBEConfirm,

        /// <summary>
        /// SystemNotification
        /// </summary>
        SystemNotification,

        /// <summary>
        /// Meeting Main Window
        /// </summary>
        TranscribeMain,

        /// <summary>
        /// TranslatorConfig
        /// </summary>
        TranslatorConfig,

        /// <summary>
        /// Members from here to NoChage have no doc comments; their names are their only
        /// description.
        /// </summary>
        TranscribeTransfer,

        TranscribeEdit,
        OpenMeetingNotify,

        AiSubtitle,

        SubtitleDirectly,

        CommonNotification,

        MeetingAssistantMain,

        /// <summary>
        /// Placeholder meaning the current view is left as it is.
        /// </summary>
        NoChage,


        /// <summary>
        /// Transcribe Config Dialog 
        /// </summary>
        FileWindow,

        /// <summary>
        /// Account LogOff View
        /// </summary>
        AccountLogoff,

        /// <summary>
        /// Remove Mask
        /// </summary>
        RemoveMask,

        /// <summary>
        /// Rename Device Name
        /// </summary>
        RenameDevice,

        /// <summary>
        /// Device window
        /// </summary>
        Device,
        /// <summary>
        /// Setting window opened from the device page.
        /// </summary>
        SettingWindow,
        /// <summary>
        /// FW Upgrade
        /// </summary>
        FWUpgrade,

        /// <summary>
        /// About
        /// </summary>
        AboutWindow,


        /// <summary>
        /// ExportFileWindow
        /// </summary>
        ExportFileWindow,
        /// <summary>
        /// MoveToWindow
        /// </summary>
        MoveToWindow,

        /// <summary>
        /// Edit Tip Window
        /// </summary>
        EditTipsWindow,


        /// <summary>
        /// Create Folder Window
        /// </summary>
        CreateFolder,


        /// <summary>
        /// Coupon Window
        /// </summary>        
        CouponWindow,


        /// <summary>
        /// Notice Window
        /// </summary>  
        NoticeWindow,


        /// <summary>
        /// Export multi files Window
        /// </summary>  
        ExportMultiFilesWindow,

        /// <summary>
        /// Delete folder and files Window
        /// </summary> 
        DeleteFolderAndFiles,

        /// <summary>
        /// 录音窗口
        /// </summary>
        Recording,

                /// <summary>
        /// Save AMM/WAV Audio File
        /// </summary>
        AudioFileStore,




        /// <summary>
        /// Save AMM/WAV Audio File
        /// </summary>
        AudioFileStoreBySmartKey,

        /// <summary>
        /// Save AMM/WAV Audio File
        /// </summary>
        ErrAudioFileStore,


        /// <summary>
        /// Window of Purchase Window
        /// </summary> 
        Purchase,



        /// <summary>
        /// Window of Purchase Window
        /// </summary> 
        PurchaseNoWait,


        /// <summary>
        /// Window of Purchase Window
        /// </summary> 
        PurchaseDirectly,

        // Views and dialogs that the windows (part 002) name and no member above stands for.
        Message,
        SmartKeyView,
        MainView,
        StopTranslateDialog,
        AccountOccupiedDialog,
        TranslatePlayBackView,

        // Other names the windows use for the members above.
        TranscribeBubble = EditTipsDialog,
        NormalOfflineErrorBubble = CustomDialog,
        HomeView = MeetingAssistantMain,
        MEETING_RECORDS = Message,
        DeviceView = Device,
        SubtitleWindow = Subtitle,
        ReadyView = SubtitleDirectly,
        Transcribe = TranscribeMain,
        TranslationMainWindow = TranscribeMain,
        LiveSubtitleWindow = AiSubtitle,
        TranscribeEditWindow = TranscribeEdit,
        TranslateView = Translator,
        RecorderView = Recording,
        INFO_DIALOG = MessageDialog,
        ConfirmRefreshCanvasTranslation = MessageDialog,
        BalanceNotEnoughDialog = Purchase,
        TranscribeTimeInsufficientPrompt = Purchase,
        PurchaseDialog = PurchaseNoWait,
        Recharge = PurchaseDirectly,
        SaveAudioDialog = AudioFileStore,
        FileRenameDialog = FileWindow,
        CreateFolderDialog = CreateFolder,
        INPUT_FOLDER_NAME_DIALOG = CreateFolder,
        DeleteFolderDialog = DeleteFolderAndFiles,
        DELETE_FOLDER_DIALOG = DeleteFolderAndFiles,
        CouponDialog = CouponWindow,
        ACTIVATION_INPUT_DIALOG = CouponWindow,
        NoticeDialog = NoticeWindow,
        ExportFileDialog = ExportFileWindow,
        ExportButtonDialog = ExportFileWindow,
        MoveToDialog = MoveToWindow,
        EditTipsDialog = EditTipsWindow,
        ExportMultiFilesDialog = ExportMultiFilesWindow,
        EXPORT_DIALOG = ExportMultiFilesWindow,
        DeviceUpgradeDialog = FWUpgrade,
        DialogView2FWUpgrade = FWUpgrade,
        OpenOOBEConfirmNotify = OpenOOBEConfirm,
        CommonNotify = CommonNotification,
        UsersPromptToast = SystemNotification,
        AccountLogoffDialog = AccountLogoff,
        LogoffView = AccountLogoff,
        DeviceRenameDialog = RenameDevice,
        AboutDialog = AboutWindow,
        CloseMask = RemoveMask
    }


    /// <summary>
    /// Availability of the VSI plugin, combined with microphone mute and whether an upgrade package
    /// exists.
    /// </summary>
    public enum VSIStatusType
    {
        /// <summary>
        /// VSI Unavaiable
        /// </summary>
        VSIUnavailable,

        /// <summary>
        /// VSI Available
        /// </summary>
        VSIAvailable,

        /// <summary>
        /// VSI Available, microphone mute
        /// </summary>
        VSIAvailableMicrophoneMute,

        /// <summary>
        /// VSI unavailable, plugin has upgrade package
        /// </summary>
        VSIUnavailable_HasUpgradePack,

        /// <summary>
        /// VSI available, plugin has upgrade package
        /// </summary>
        VSIAvailable_HasUpgradePack,

        /// <summary>
        /// VSI available, plugin has upgrade package,mute mode
        /// </summary>
        VSIAvailableMicrophoneMute_HasUpgradePack,

        /// <summary>
        /// VSI not supported on this machine
        /// </summary>
        NoSupport
    }
}
