namespace Evritra.Voice.Common
{
    /// <summary>
    /// Section and key names shared by every settings store. Saved files already hold these exact
    /// strings, so renaming a constant strands data stored under the old name. Section names in the
    /// INI files are case-insensitive.
    /// </summary>
    public class ConfigStrings
    {
        //all value for bool
        //[SettingSection  Key] 
        //This is General section.
        public const string SettingSection = "setting";
        public const string Key_Setting_TranslateSavePath = "Setting_TranslateSavePath";    //Translation
        public const string Key_Setting_SubtitleSavePath = "Setting_SubtitleSavePath";  //AI Subtitle
        public const string Key_Setting_AutoUpdateType = "Setting_AutoUpdateType";
        public const string Key_Setting_AutoUpdateSwitch = "Setting_AutoUpdateSwitch";
        public const string Key_Setting_VoIP = "Setting_VoIP";  // MS Teams
        public const string Key_Setting_ThinkplusStart = "Thinkplus_Start";
        public const string Key_Setting_SkipPunctuation = "SkipPunctuation";
        public const string Key_AutoSaveTextInfo = "AutoSaveTextInfo";
        public const string Key_AutoSaveRecording = "AutoSaveRecording";
        public const string Key_ConfimToCloseTranslator = "ConfimToCloseTranslator"; // "true" or "false"
        public const string Key_Transcribe_Composing = "Display_Composing";
        /// <summary>
        /// Value_ constants are stored values, not keys. Single_Source, Single_Target and Both are
        /// the choices listed for Key_Subtitle_SourceTargetText.
        /// </summary>
        public const string Value_Single_Source = "Single_Source";
        public const string Value_Signle_Target = "Single_Target";
        public const string Value_Both = "Both";
        public const string Key_Translate_AutoPlay = "Translate_AutoPlay"; // "true" or "false"     
        public const string Key_VoiuceInput_AutoPlay = "VoiuceInput_AutoPlay"; // "true" or "false"
        public const string Key_VoiuceInput_ConfimToClose = "VoiuceInput_ConfimToClose"; // "true" or "false"
        public const string Key_UserExperiencePlan = "UserExperiencePlan"; //int: 0, 1 , 2 , 3
        public const string Key_AutoStartup = "AutoStartup"; //false or true (default).
        public const string Key_LastTimePrompt = "LastTimePrompt"; //|0|1-0|2
        public const string Key_EndPoint = "EndPoint"; //empty, default, communications
        public const string Key_Language = "Language"; //en-US
        public const string Key_ActiveEnable = "enable"; //true or false
        public const string Key_Setting_QuickStart = "Setting_QuickStart"; //Left Alt+Tab or left alt+s
        public const string Key_Setting_QuickStart_RightBtn = "Setting_QuickStart_RightBtn"; //Yes or No
        public const string Key_MeetingNotify = "MeetingNotify"; //true or false
        /// <summary>
        /// Value_Setting_ constants are also stored values, not key names.
        /// </summary>
        public const string Value_Setting_AutoUpdate = "AutoUpdate";
        public const string Value_Setting_AutoUpdateCheck = "AutoUpdateCheck";
        public const string Value_Setting_Menu = "Menu";
        public const string Value_Setting_Translator = "Translator";
        public const string Value_Setting_Transfer = "Transfer";
        public const string Value_Setting_TranscribeEdit = "TranscribeEdit";
        public const string Value_Setting_StartTranslating = "StartTranslating";
        public const string Value_Setting_AiSubtitle = "AiSubtitle";
        public const string Value_Setting_VoiceToText = "VoiceToText";


        //[SubtitleSection  Key] 
        //This is Subtitle section.
        public const string SubtitleSection = "subtitle";
        public const string Key_Subtitle_WindowWidth = "Subtitle_WindowWidth"; //< 1500
        public const string Key_Subtitle_ParkingPosition = "Subtitle_ParkingPosition"; //The value can be leftTop, rightTop, leftBottom, rightBottom and Free
        public const string Key_Subtitle_AutoPlay = "Subtitle_AutoPlay"; //true, false
        public const string Key_Subtitle_SourceTargetText = "Subtitle_SourceTargetText"; //Single_Source, Single_Target, Both
        public const string Key_Subtitle_FontSize = "Subtitle_FontSize"; //The font size, default 16
        public const string Key_Subtitle_FontColor = "Subtitle_FontColor"; //The font color, Red, Green, Blue
        public const string Key_Subtitle_TargetFontColor = "Subtitle_TargetFontColor"; //The font color, Red, Green, Blue
        public const string Key_Subtitle_MicOpen = "Subtitle_MicOpen"; //true, false
        public const string Value_Subtitle_FontColor_Red = "Red";
        public const string Value_Subtitle_FontColor_Green = "Green";
        public const string Value_Subtitle_FontColor_Blue = "Blue";
        public const string Key_Subtitle_LockerState = "Subtitle_LockerState";//{isLocked:false}
        public const string Key_Subtitle_LineCount = "Subtitle_LineCount";//{2,3,5} default 2 lines

        //[TranslatorSection  Key] 
        //This is Translator section.
        public const string TranslatorSection = "Translator";
        public const string _normalLeftKey = "NormalLeft";
        public const string _normalTopKey = "NormalTop";
        public const string size_Width = "Width"; //{width:500}
        public const string size_Height = "Height"; //{Height:200}

        public const string Key_MicroState = "VoiceInputType"; //UserConversation, UserTextMessage, AiSubtitle
        public const string Key_FromLanguage = "FromLanguage";
        public const string Key_ToLanguage = "ToLanguage";
        public const string IsTranslateStickingKey = "IsSticking"; //true, false
        public const string Key_FontSize = "FontSize";
        public const string Key_FontSize_Translating = "FontSize_Translating";

        //Local transfer
        public const string Key_Transfer_SourceLanguage = "Transfer_SourceLanguage";

        // Transcribe
        public const string Key_TranscribeField = "TranscribeField";

        public const string Key_OOBEShownOnFirstLaunch = "OOBEShownOnFirstLaunch";

        public const string Key_Feedbcack_Comment = "Feedbcack_Comment"; //{Comment:"xxx"}
        public const string Key_Feedbcack_CommentPrompt = "Feedbcack_CommentPrompt"; //{Prompt:1}

        // Product section
        public const string ProductSection = "product";
        public const string Key_Product_Cuiserver = "cuiserver"; //{cuiserver:"http://xxx"}

        // FeedBack section
        public const string FeedBackSection = "FeedBack";
        public const string Key_LastReplyTime = "LastReplyTime"; //|0|2021-09-081,2021-08-011

        #region OOBE
        public const string Value_OOBE_IntervalCheck = "2,4,7,14,30";
        /// <summary>
        /// 60 minutes times 60 seconds times 1000 milliseconds.
        /// </summary>
        public const int Value_OOBE_Times_MillSeconds = 3600000; //1 hour millisenconds -> 3600000
        public const int Value_OOBE_CurrentTime = 0;
        #endregion OOBE
        /// <summary>
        /// The private constructor keeps this constants-only class from being created outside it.
        /// </summary>
        private ConfigStrings()
        {

        }
    }
}
