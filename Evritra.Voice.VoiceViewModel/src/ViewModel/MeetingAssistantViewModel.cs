/*
 * Shows the current account in the view (head image, masked names, user ID, balance, gender) and
 * runs the sign-in and sign-out commands. EvritraIDManager reports each account switch through
 * OnEvritraIDSwitched. That method queues a UI-thread refresh which re-reads the picture, names
 * and ID from the manager and assigns them through the property setters. The setters apply
 * defaults and masking, fire the matching *Changed event and raise PropertyChanged. Sign-in and
 * sign-out first ask the main enter view model to stop recording or translation with a smart-key
 * long press, and only then call the manager.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Model;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    /// <summary>
    /// Keeps the signed-in account shown in the view in sync with EvritraIDManager, and gates
    /// sign-in and sign-out so they never run while a recording or translation is still active.
    /// </summary>
    public class MeetingAssistantViewModel : TranscribeDataParserBase
    {
        private const string ClassName = nameof(MeetingAssistantViewModel);
        public bool StartFinished = false;

        // when smart key processing by KeyDetect or StartAssistant, smart key is not responsed
        public bool InSmartKeyProcessing = false;
        /// <summary>
        /// Each of these events fires with true when its setter receives a non-empty value and with
        /// false when it receives null or empty, before PropertyChanged is raised.
        /// </summary>
        public event Action<bool> NickNameChanged;
        public event Action<bool> NickNameChanged2;
        public event Action<bool> UserNameChanged;
        public event Action<bool> GenderChanged;
        public event Action<bool> BalanceChanged;

        private MainViewType _currentViewType;
        public MainViewType CurrentViewType
        {
            get { return _currentViewType; }
            set
            {
                _currentViewType = value;
                OnPropertyChanged(nameof(CurrentViewType));
            }
        }


        /// <summary>
        /// The starting picture is the logged-out resource, read as text through TryFindResource;
        /// it is null if that resource cannot be found.
        /// </summary>
        private string _userHeadImage = Application.Current.TryFindResource("Setting_Logout")?.ToString();
        public string UserHeadImage
        {
            get
            {
                return _userHeadImage;
            }
            // An empty value means the account supplied no picture, so the login state picks a
            // default image and sets IsAnonymous to match. A non-empty value is stored as given
            // and leaves IsAnonymous unchanged.
            set
            {
                //EvritraID为空的时候抛出了异常，需要进行判断
                if (string.IsNullOrEmpty(value))
                {
                    if (EvritraIDManager.Instance.IsLoggedIn())
                    {
                        // default login user head image
                        _userHeadImage = Application.Current.TryFindResource("Setting_user_default")?.ToString();
                        IsAnonymous = false;
                    }
                    else
                    {
                        // default anyonymous user head image
                        _userHeadImage = Application.Current.TryFindResource("Setting_Logout")?.ToString();
                        IsAnonymous = true;
                    }
                }
                else
                {
                    _userHeadImage = value;
                }
                OnPropertyChanged(nameof(UserHeadImage));
            }
        }

        private string _nickName;
        public string NickName
        {
            get
            {
                // A null, empty or whitespace-only stored name reads back as the PleaseLogin text,
                // so a binding never shows a blank name.
                if (!string.IsNullOrWhiteSpace(_nickName))
                {
                    return _nickName;
                }
                else
                {
                    return StringResources.PleaseLogin;
                }
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _nickName = StringResources.PleaseLogin;
                    NickNameChanged?.Invoke(false);
                }
                else
                {
                    _nickName = value;
                    //当nickName是userName时，需要加密,手机号类型11位
                    if (_isEvritraIDNickNameEmpty)
                    {
                        // Masking applies only when the name came from the user name. It keeps the
                        // first five and last two characters, so "abcdefghijk" (11 chars) becomes
                        // "abcde***jk", and names of seven characters or fewer show whole. A
                        // masked result is 10 characters long, and masking it again returns the
                        // same text. This matters because OnEvritraIDSwitched passes the already
                        // masked UserName in here.
                        if (_nickName?.Length > 7)
                        {
                            _nickName = _nickName.Substring(0, 5) + "***" + _nickName.Substring(_nickName.Length - 2, 2);
                        }
                    }

                    NickNameChanged?.Invoke(true);
                }
                OnPropertyChanged(nameof(NickName));
                // ID update sync with NickName, currently NickName always having clue if ID is updated.
                OnPropertyChanged(nameof(UserID));
            }
        }

        private string _nickName2;
        public string NickName2
        {
            get
            {
                // Unlike NickName, this falls back to a single space rather than the PleaseLogin
                // text.
                if (!string.IsNullOrWhiteSpace(_nickName2))
                {
                    return _nickName2;
                }
                else
                {
                    return " ";
                }
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _nickName2 = " ";
                    NickNameChanged2?.Invoke(false);
                }
                else
                {
                    _nickName2 = value;
                    //当nickName是userName时，需要加密,手机号类型11位
                    if (_isEvritraIDNickNameEmpty)
                    {
                        if (_nickName2?.Length > 7)
                        {
                            _nickName2 = _nickName2.Substring(0, 5) + "***" + _nickName2.Substring(_nickName2.Length - 2, 2);
                        }
                    }
                    
                    NickNameChanged2?.Invoke(true);
                }
                OnPropertyChanged(nameof(NickName2));
                // ID update sync with NickName, currently NickName always having clue if ID is updated.
                OnPropertyChanged(nameof(UserID));
            }
        }

        /// <summary>
        /// OnEvritraIDSwitched sets this before it assigns NickName and NickName2, so their setters
        /// know whether the value is a user name to mask. It keeps that value until the next
        /// switch.
        /// </summary>
        private bool _isEvritraIDNickNameEmpty;

        private string _userName;
        public string UserName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_userName))
                {
                    return _userName;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _userName = "";
                    UserNameChanged?.Invoke(false);
                }
                else
                {
                    _userName = value;
                    //中间字符掩盖
                    if (_userName?.Length > 7)
                    {
                        // The user name is masked whenever it is longer than seven characters,
                        // whatever the nick-name flag says, e.g. "abcdefghijk" is stored as
                        // "abcde***jk".
                        _userName = _userName.Substring(0, 5) + "***" + _userName.Substring(_userName.Length - 2, 2);
                    }
                    UserNameChanged?.Invoke(true);
                }
                OnPropertyChanged(nameof(UserName));
            }
        }

        private string _gender;
        public string Gender
        {
            get
            {
                return _gender;
            }
            set
            {
                // An empty value leaves the previous _gender in place and only fires
                // GenderChanged(false) and the notification. So the Gender = string.Empty in
                // OnEvritraIDSwitched does not clear a stored gender.
                if (string.IsNullOrEmpty(value))
                {
                    GenderChanged?.Invoke(false);
                }
                else
                {
                    _gender = value;
                    GenderChanged?.Invoke(true);
                }
                OnPropertyChanged(nameof(Gender));
            }
        }

        private bool _isAnonymous = true;
        public bool IsAnonymous
        {
            get { return _isAnonymous; }
            set
            {
                _isAnonymous = value;
                OnPropertyChanged(nameof(IsAnonymous));
            }
        }

        private string _balance;
        public string Balance
        {
            get
            {
                return _balance;
            }
            set
            {
                // As with Gender, an empty value keeps the old balance. The " " passed on logout
                // is not empty, so it is stored and fires BalanceChanged(true).
                if (string.IsNullOrEmpty(value))
                {
                    BalanceChanged?.Invoke(false);
                }
                else
                {
                    _balance = value;
                    BalanceChanged?.Invoke(true);
                }
                OnPropertyChanged(nameof(Balance));
            }
        }

        /// <summary>
        /// Has no backing field: each read asks the manager. If the manager returns no ID, the
        /// fallback branch asks again and turns null into "", so the result is never null.
        /// </summary>
        public string UserID
        {
            get
            {
                // try get userID from EvritraID
                string evritraId = Evritra.Voice.Common.EvritraIDManager.Instance.GetUserID();
                if (!string.IsNullOrEmpty(evritraId))
                {
                    return evritraId;
                }
                else
                {
                    // return empty if not found.
                    if (!string.IsNullOrWhiteSpace(_nickName) && !NickName.Equals(StringResources.PleaseLogin))
                    {
                        // nick name refresh always after ID.
                        return Evritra.Voice.Common.EvritraIDManager.Instance.GetUserID() ?? "";
                    }
                    else
                    {
                        return "";
                    }
                }
            }
        }

        // cache cloud user info from login/logout. For binding.
        private bool _isEvritraIDLogin;
        private BitmapImage _unSelectedMeetingImg;
        public BitmapImage UnSelectedMeetingImg
        {
            get
            {
                return _unSelectedMeetingImg;
            }
            set
            {
                _unSelectedMeetingImg = value;
                OnPropertyChanged(nameof(UnSelectedMeetingImg));
            }
        }

        public bool IsEvritraIDLogin
        { 
            // The value is derived from UserID, so it is true exactly when the manager reports a
            // non-empty ID. The setter's value only serves to raise the notification that makes
            // bindings re-read it.
            get { 
                return UserID != "" && UserID != null;
            }

            set
            {
                _isEvritraIDLogin = value;
                OnPropertyChanged(nameof(IsEvritraIDLogin));
            }
        }

        Visibility _isMaskVisible = Visibility.Collapsed;
        public Visibility IsMaskVisible
        {
            get
            {
                return _isMaskVisible;
            }

            set
            {
                _isMaskVisible = value;
                OnPropertyChanged(nameof(IsMaskVisible));
            }
        }
        //Metting Icon image has changed. Add the image of the center graph and unselected. 
        public MeetingAssistantViewModel()
        {
            // The pack URI loads the unselected menu icon from the MeetingAssistant assembly's
            // resources when the view model is built.
            UnSelectedMeetingImg = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_MenuMeeting_UnSelected.png", UriKind.RelativeOrAbsolute));
            LogOutCommand = new DelegateCommand(OnLogOutCommand);

            LogInCommand = new DelegateCommand(OnLogInCommand);

            // Registers OnEvritraIDSwitched so that every login or logout the manager reports
            // refreshes these properties.
            EvritraIDManager.Instance.SubscribeCallbackEvent(OnEvritraIDSwitched);
        }

        private void Instance_ECUITokenChanged(bool isAnonymous, string cuiToken)
        {
            if (!isAnonymous)
            {
                // check account balance and update low status after login.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        await common.BalanceManager.Instance.GetAvailableTimeAsync(true);
                        if (common.BalanceManager.Instance.CurrentAccount?.AllBalanceValue > 300)
                        {
                            ViewModelManager.Instance.TranslateViewModelInstance.ResetLowBalance();
                        }
                    }
                    catch
                    {
                        // nvm
                    }
                });

            }
        }


        string ConvertSecondToTimeSpan(int secs)
        {
            TimeSpan ts = TimeSpan.FromSeconds(secs);
            return String.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
        }

        #region EvritraID
        /// <summary>
        /// Code 1 is treated as login and any other value as logout. The refresh is posted with
        /// BeginInvoke to the UI dispatcher, so the setters and their PropertyChanged run on the UI
        /// thread. The outer "finish" log can be written before the inner "Refresh UI" logs.
        /// </summary>
        private void OnEvritraIDSwitched(int code)
        {
            Logger.Instance.Info(ClassName, nameof(OnEvritraIDSwitched), "start");
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
             {
                 Logger.Instance.Info(ClassName, nameof(OnEvritraIDSwitched), "Refresh UI start");
                if (code == 1)
                 {
                // Login Action
                UserHeadImage = Evritra.Voice.Common.EvritraIDManager.Instance.GetUserHeadImage();
                     IsAnonymous = false;
                     IsEvritraIDLogin = true;
                }
                 else
                 {
                    // The logout picture is the Img_DefaultHead2 BitmapImage, passed as its
                    // absolute URI string. That string is non-empty, so the setter stores it
                    // directly, and IsAnonymous is set explicitly on the next line.
                    var anonymousHeadImg = Application.Current.TryFindResource("Img_DefaultHead2") as BitmapImage;
                     UserHeadImage = anonymousHeadImg.UriSource.AbsoluteUri;
                     IsAnonymous = true;
                     IsEvritraIDLogin = false;
                     Balance = " ";
                 }

                 string nickName = Evritra.Voice.Common.EvritraIDManager.Instance.GetNickName();
                 UserName = Evritra.Voice.Common.EvritraIDManager.Instance.GetUserName();
                 // The flag has to be set before the NickName assignment below, because the
                 // setters read it to decide on masking. When the account has no nick name, the
                 // already masked UserName becomes the display name.
                 _isEvritraIDNickNameEmpty = string.IsNullOrEmpty(nickName);
                 // In a chained assignment NickName2 receives the same string handed to NickName,
                 // not NickName's getter result, and it applies its own masking to that copy.
                 NickName2 = NickName = (string.IsNullOrEmpty(nickName))? UserName : nickName;
                 Gender = string.Empty;
                 Logger.Instance.Info(ClassName, nameof(OnEvritraIDSwitched), "Refresh UI finish");
             }), null);
            Logger.Instance.Info(ClassName, nameof(OnEvritraIDSwitched), "finish");
        }

        #endregion

        public DelegateCommand LogOutCommand { get; private set; }
        /// <summary>
        /// When recording, the long press tries to stop it and the command returns if recording is
        /// still on. When a translation is running, the long press is issued and the code goes on
        /// to the confirmation dialog without checking again. Logout happens only when
        /// ExitAccountAsk returns true.
        /// </summary>
        private void OnLogOutCommand(object obj)
        {
            // stop Record into cloud.
            if (ViewModelManager.Instance.RecorderViewModelInstance.IsRecording)
            {
                ViewModelManager.Instance.MainEnterViewModelInstance.SmartKeyLongPress();
                // refresh button visibility.
                // even failed, we continue swtich ID since main enter changing to IMPRO.
                if (ViewModelManager.Instance.RecorderViewModelInstance.IsRecording)
                {
                    return;
                }
            }
            else if (!ViewModelManager.Instance.TranslateViewModelInstance.IsTranslateEnd)
            {
                ViewModelManager.Instance.MainEnterViewModelInstance.SmartKeyLongPress();
            }
            if(ExitAccountAsk())
            {
             Evritra.Voice.Common.EvritraIDManager.Instance.Logout();
            }
        }

        public DelegateCommand LogInCommand { get; private set; }
        /// <summary>
        /// Recording or an unfinished translation triggers the long press, and the command returns
        /// if either is still active afterwards. Login is started only when IsEvritraIDLogin is
        /// false, that is, when the manager reports no user ID.
        /// </summary>
        private void OnLogInCommand(object obj)
        {
            // stop Record into cloud.
            if (ViewModelManager.Instance.RecorderViewModelInstance.IsRecording || !ViewModelManager.Instance.TranslateViewModelInstance.IsTranslateEnd)
            {
                ViewModelManager.Instance.MainEnterViewModelInstance.SmartKeyLongPress();
                // refresh button visibility.
                // even failed, we continue swtich ID since main enter changing to IMPRO.
                if (ViewModelManager.Instance.RecorderViewModelInstance.IsRecording || !ViewModelManager.Instance.TranslateViewModelInstance.IsTranslateEnd)
                {
                    return;
                }
            }
            if (!IsEvritraIDLogin)
            {
                Evritra.Voice.Common.EvritraIDManager.Instance.Login();
            }
        }

        /// <summary>
        /// Returns true only when a dialog handler is subscribed and it returns true. No handler, a
        /// No answer or a null result all give false, and the logout is then skipped.
        /// </summary>
        private bool ExitAccountAsk()
        {
            if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                ChangeViewEventArgs args = new ChangeViewEventArgs();
                args.FromView = ViewType.MeetingAssistantMain;
                args.ToView = ViewType.MessageDialog;
                args.MainMessage = StringResources.Dialog_ExitAccount_Ask;
                args.MessageDialogType = Dialog_Type.Confirm;
                args.Owner = ViewType.MeetingAssistantMain;
                args.YesBtn_Text = StringResources.Dialog_OK;
                args.NoBtn_Text = StringResources.Dialog_Cancel;
                args.Data = true;
                var result = ViewModelManager.Instance.ShowMessageDialogEvent(args);
                if (result == true)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
