/*
 * Hosts the application's background main window: it owns the tray icon and its context menu,
 * relays view-model and smart-key events to the meeting assistant window and the subtitle window,
 * and hooks window messages for display, DPI, hotkey, copy-data and power changes. The constructor
 * attaches the smart-key and token handlers and calls Initial, which sets up the layout, hotkey
 * and view-model managers and subscribes to ViewModelManager events before
 * ViewModelManager.Initial runs. The tray icon and menu are built only when the view model raises
 * InitTrayIcon, and from then on its image and tooltip follow the shared fields _notifyIcon_Icon,
 * _notifyIcon_Text, _trayIconType and _redCirclePrompt_Source. Closing runs in reverse: OnClosing
 * removes the tray icon and calls UnInitial, and OnClosed shuts the application down.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Common.NativeModel;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.MeetingAssistant.Controls;
using Evritra.Voice.MeetingAssistant.Device;
using Evritra.Voice.MeetingAssistant.Upgrade;
using Evritra.Voice.MeetingAssistant.Views;
using Evritra.Voice.MeetingAssistant.Views.Subtitle;
using Evritra.Voice.Notification;
using Evritra.Voice.VoiceEngine;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel;
using Evritra.Voice.WindowManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using Icon = System.Drawing.Icon;
using LVC = Evritra.Voice.Common;
using LVMVM = Evritra.Voice.VoiceViewModel.Model;
using LVMVMM = Evritra.Voice.VoiceViewModel.ViewModel.MonitorStateManager;
using LVVM = Evritra.Voice.VoiceViewModel;
using Res = Evritra.Voice.Localization.PresenterDisplay.StringResources;

namespace Evritra.Voice.MeetingAssistant
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Field
        /// <summary>
        /// Source tag passed to the logger on every log line written by this class.
        /// </summary>
        private static readonly string ClassName = "MainWindow";

        /// <summary>
        /// Guards ChangeTrayIcon's update of _trayIconType, _notifyIcon_Icon and _notifyIcon_Text.
        /// It is static, so one lock is shared by every MainWindow instance.
        /// </summary>
        private static readonly object _changeIconLock = new object();

        /// <summary>
        /// Held while a smart-key request from the meeting assistant window is replayed through
        /// Instance_ESmartKeyEvent.
        /// </summary>
        private static readonly object _smartKeyLock = new object();

        /// <summary>
        /// Tray image, loaded from NotifyIcon.ico in the application base directory when the window
        /// is constructed. ChangeTrayIcon reloads it from the same file.
        /// </summary>
        private Icon _notifyIcon_Icon = new Icon(AppDomain.CurrentDomain.BaseDirectory + "NotifyIcon.ico");
        /// <summary>
        /// Tooltip text for the tray icon. It holds the offline title until GenerateNotifyIconText
        /// first runs. Before it is applied, the tray setters replace any value longer than 63
        /// characters.
        /// </summary>
        private string _notifyIcon_Text = Res.ContextMenu_Title_Offline;
        /// <summary>
        /// Created on first use by ShowSubtitleWindow. OnCloseViewEvent only hides it, so the same
        /// instance is shown again later.
        /// </summary>
        private SubtitleWindow _subtitleWindow;
        /// <summary>
        /// Stays null until InitTrayIcon runs, and RemoveIconOnExit sets it back to null.
        /// ChangeTrayIcon and the text setters skip the tray update while it is null.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _trayIcon;
        /// <summary>
        /// Context menu opened above the tray icon. SetNotifyIconMenuItem builds it, and it is
        /// discarded and rebuilt when the tray click handler throws.
        /// </summary>
        private VoiceContextMenu _notifyIconMenu;
        private CustomToastWindow _toastWindow;

        /// <summary>
        /// Raw startup arguments. Instance_ECUITokenChanged acts only on the exact value
        /// "FromSmartKey", then empties this field.
        /// </summary>
        private string _appArgs = "";

        /// <summary>
        /// Status most recently passed to ChangeTrayIcon. The unread-message handlers pass it back
        /// in to refresh the icon when the prompt sources change.
        /// </summary>
        private LVVM.VSIStatusType _trayIconType;
        /// <summary>
        /// Flags for the sources that want the red-dot prompt on the settings menu item; the prompt
        /// shows while any flag is set. Example: with OutsideWindow|FeedbackWindow set, clearing
        /// OutsideWindow leaves FeedbackWindow, so the prompt stays on.
        /// </summary>
        private LVVM.RedCirclePrompt_Source _redCirclePrompt_Source = LVVM.RedCirclePrompt_Source.None;

        /// <summary>
        /// Created on first use by ShowMeetingAssistantMainWindow or EnterFunctionWindow and reused
        /// afterwards. SelectMenu dereferences it without a null check.
        /// </summary>
        private MeetingAssistantWindow _meetingAssistantWindow;
        #endregion

        /// <summary>
        /// Shell call that fills iconLocation with the screen rectangle of the tray icon identified
        /// by the owner window handle and icon id in the identifier.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "Shell_NotifyIconGetRect", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int Shell_NotifyIconGetRect([In] ref NOTIFYICONIDENTIFIER identifier, out LVC.NativeHelper.RECT iconLocation);

        public MainWindow(string args)
        {
            // The constructor attaches handlers to the singletons first, then records the
            // arguments and runs Initial, so events raised during initialization already find
            // their handlers.
            Logger.Instance.Info(ClassName, "MainWindow Initial", new string[] { });

            InitializeComponent();

            Title = "MeetingAssistantMainWindow";

            // Removing before adding keeps each handler attached once on these singletons, even if
            // the constructor runs again.
            MsgWnd.Instance.ESmartKeyEvent -= Instance_ESmartKeyEvent;
            MsgWnd.Instance.ESmartKeyEvent += Instance_ESmartKeyEvent;

            VoiceRecognizeController.Instance.ECUITokenChanged -= Instance_ECUITokenChanged;
            VoiceRecognizeController.Instance.ECUITokenChanged += Instance_ECUITokenChanged;

            _appArgs = args;
            // This uses Contains, while Instance_ECUITokenChanged needs an exact match. For
            // example, "-x FromSmartKey" sets the start flag here but never opens the window on a
            // token change.
            LVC.WindowHelper.SetAppStartArgs(_appArgs.Contains("FromSmartKey"));

            // Initial subscribes to the ViewModelManager events before it calls
            // ViewModelManager.Initial(args).
            Initial(args);

            Logger.Instance.Info(ClassName, $"After MainWindow Initial, {_appArgs}", new string[] { });
        }

        private void Instance_ECUITokenChanged(bool isAnonymous, string cuiToken)
        {
            // Empty arguments mean either a normal start or that the smart-key start has already
            // been handled, so nothing happens.
            if (string.IsNullOrEmpty(_appArgs))
            {
                return;
            }

            if (_appArgs != "FromSmartKey")
            {
                return;
            }

            // The window opens at HomeView only for the first token change after a smart-key
            // start. isAnonymous and cuiToken only reach the log.
            InvokeAppBySmartkey();

            Logger.Instance.Info(ClassName, $"{nameof(Instance_ECUITokenChanged)}, _appArgs: {_appArgs}, isAnonymous: {isAnonymous}", new string[] { });
            // The smart-key start opens the window once, not on every later token change.
            _appArgs = "";
        }

        private void InvokeAppBySmartkey()
        {
            // Dispatcher.Invoke runs the call on the UI thread and blocks the raising thread until
            // the window has been shown.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ShowMeetingAssistantMainWindow(LVVM.ViewType.HomeView);
            });
        }

        private void Instance_ESmartKeyEvent(MsgWnd.SmartKeyAction action, bool islongPressed)
        {
            // The whole handler runs synchronously on the UI dispatcher, because MsgWnd may raise
            // the event from another thread. _meetingAssistantWindow_ExecuteSmartKey also calls
            // it, always as a short press.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // A long press goes to the view model whatever the action is, and no window is
                // shown.
                if (islongPressed)
                {
                    LVVM.ViewModelManager.Instance.MainEnterViewModelInstance.SmartKeyLongPress();
                    return;
                }

                switch (action)
                {
                    case MsgWnd.SmartKeyAction.OpenApp:
                        // SmartKeyView makes SelectMenu pick NoChange, so the window opens on
                        // whatever page it last showed.
                        ShowMeetingAssistantMainWindow(LVVM.ViewType.SmartKeyView);
                        break;
                    case MsgWnd.SmartKeyAction.StartRecord:
                        // Each start action shows the home page first and then starts its task, so
                        // the page is visible when recording or transcription begins.
                        ShowMeetingAssistantMainWindow(LVVM.ViewType.HomeView);
                        LVVM.ViewModelManager.Instance.MainEnterViewModelInstance.SmartKeyStartRecord();
                        break;
                    case MsgWnd.SmartKeyAction.StartTranscibe:
                        ShowMeetingAssistantMainWindow(LVVM.ViewType.HomeView);
                        LVVM.ViewModelManager.Instance.MainEnterViewModelInstance.SmartKeyStartTrans();
                        break;
                    case MsgWnd.SmartKeyAction.StartTranslate:
                        ShowMeetingAssistantMainWindow(LVVM.ViewType.HomeView);
                        // The true argument chooses translation; StartTranscibe calls the same
                        // method without it for plain transcription.
                        LVVM.ViewModelManager.Instance.MainEnterViewModelInstance.SmartKeyStartTrans(true);
                        break;
                    default:
                        break;
                }
            });
        }

        private void Initial(string args)
        {
            // Initial's steps run in order: layout, menu alignment and hotkeys first, then the
            // view models, then the event subscriptions, and only then ViewModelManager.Initial.
            Logger.Instance.Info(ClassName, "Initial", "Begin, args=" + args + ".", new string[] { });

            // UnInitial undoes this and HotKeyManager.Initial.
            LayoutManager.Instance.Initial();
            // This must run before any menu opens, because it changes how WPF places dropped-down
            // menus.
            InitAlignmentLeft();
            LVVM.Common.HotKeyManager.Instance.Initial();

            // The view models must exist before InitSettings and before any handler below reads
            // them through ViewModelManager.Instance.
            LVVM.ViewModelManager.Instance.CreateViewModelInstances();
            LVVM.ViewModelManager.Instance.InitSettings();
            LVVM.ViewModelManager.Instance.ChangeViewEvent -= OnChangeViewEvent;
            LVVM.ViewModelManager.Instance.ChangeViewEvent += OnChangeViewEvent;
            LVVM.ViewModelManager.Instance.CloseViewEvent -= OnCloseViewEvent;
            LVVM.ViewModelManager.Instance.CloseViewEvent += OnCloseViewEvent;
            LVVM.ViewModelManager.Instance.MainWindowEvent -= ViewModel_MainWindowEvent;
            LVVM.ViewModelManager.Instance.MainWindowEvent += ViewModel_MainWindowEvent;
            LVVM.ViewModelManager.Instance.CheckFeaturesBeforeExitEvent -= OnCheckFeaturesBeforeExit;
            LVVM.ViewModelManager.Instance.CheckFeaturesBeforeExitEvent += OnCheckFeaturesBeforeExit;

            // This runs after the subscriptions, so any ChangeView, CloseView or MainWindow event
            // raised during initialization already reaches this window.
            LVVM.ViewModelManager.Instance.Initial(args);

            // Creates a named global lifecycle event; UnInitial releases it through
            // ReleaseLifeCycleEvent.
            NativeModelWrapper.CreateLifeCycleEvent("Global\\WellaRel Meeting Assistant_client_sign", true);
            UpdateOrInstallAMMWService();

            // After this call, HistoryManager reports transcription progress to TranscriptionCb.
            HistoryManager.Instance.SetTranscriptionStatusHandler(TranscriptionCb);
      
            Logger.Instance.Info(ClassName, "Initial", "End", new string[] { });
        }

        private void TranscriptionCb(HistoryProperty item, int process, TranscriptionStatus status)
        {
            // A toast appears only for TranscriptionDone. The progress value and all other
            // statuses are ignored. The message is the item's Name followed by a fixed suffix.
            if(status == TranscriptionStatus.TranscriptionDone)
            {
                NotificationAgent.Instance.ShowUWPUpgradeToast(Res.ApplicationName, item.Name + "离线转写完成", null);
            }
        }

        private void UnInitial()
        {
            // Called from OnClosing. It reverses Initial: managers, the message hook, the upgrade
            // controller, the view-model events and finally the lifecycle event.
            Logger.Instance.Info(ClassName, "UnInitial", "Begin", new string[] { });

            LayoutManager.Instance.UnInitial();
            LVVM.Common.HotKeyManager.Instance.UnInitial();

            try
            {
                // HwndSource.FromHwnd returns null when there is no source for the handle, so
                // RemoveHook would throw. The empty catch lets teardown go on in that case.
                HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                source.RemoveHook(WindowProc);
            }
            catch
            { }

            // The upgrade controller is torn down only when IsInitialized is set.
            if (Win32UpgradeController.Instance.IsInitialized)
            {
                Win32UpgradeController.Instance.UnInitial();
            }

            // The handlers are detached before ViewModelManager.UnInitial, so events raised during
            // its teardown no longer reach this closing window.
            LVVM.ViewModelManager.Instance.MainWindowEvent -= ViewModel_MainWindowEvent;
            LVVM.ViewModelManager.Instance.ChangeViewEvent -= OnChangeViewEvent;
            LVVM.ViewModelManager.Instance.CloseViewEvent -= OnCloseViewEvent;
            LVVM.ViewModelManager.Instance.CheckFeaturesBeforeExitEvent -= OnCheckFeaturesBeforeExit;
            LVVM.ViewModelManager.Instance.UnInitial();

            NativeModelWrapper.ReleaseLifeCycleEvent();
            Logger.Instance.Info(ClassName, "UnInitial", "End", new string[] { });
        }

        private void UpdateOrInstallAMMWService()
        {
            Logger.Instance.Info(ClassName, "UpdateOrInstallAMMWService", "Begin", new string[] { });
            Logger.Instance.Info(ClassName, "UpdateOrInstallAMMWService", "End", new string[] { });
        }

        private void ViewModel_MainWindowEvent(object sender, LVMVM.MainWindowEventArgs e)
        {
            // BeginInvoke queues the work on this window's dispatcher and returns at once. Events
            // are handled one after another on the UI thread, in the order they were raised.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.Type)
                {
                    case LVMVM.MainWindowEventType.InitTrayIcon:
                        Logger.Instance.Info(ClassName, nameof(ViewModel_MainWindowEvent), "Invoke InitTrayIcon", new string[] { });
                        InitTrayIcon();
                        break;

                    case LVMVM.MainWindowEventType.ShowNotifyIconContextMenu:
                        ShowNotifyIconContextMenu();
                        break;

                    case LVMVM.MainWindowEventType.MinimizeToSystemTray:
                        // Args counts only when it is a boxed bool. With true, CloseManual asks
                        // CheckoutBeforeExit first and may abort. Otherwise Close runs directly,
                        // which starts OnClosing and the shutdown.
                        var isShownPopupWindow = false;
                        if (e.Args != null && e.Args is bool)
                            isShownPopupWindow = (bool)e.Args;
                        if (isShownPopupWindow)
                            CloseManual();
                        else
                            Close();
                        break;

                    case LVMVM.MainWindowEventType.ChangeTrayIcon:
                        if (e.Args == null)
                        {
                            break;
                        }
                        // This is a direct unboxing cast, so Args must be a boxed VSIStatusType.
                        // Any other type throws inside the dispatcher callback.
                        LVVM.VSIStatusType iconType = (LVVM.VSIStatusType)e.Args;
                        ChangeTrayIcon(iconType);
                        break;

                    case LVMVM.MainWindowEventType.ChangeTrayIconTextLeftBtn:
                        if (e.Args == null)
                        {
                            break;
                        }
                        // The string is passed on, but the tooltip is rebuilt from the current
                        // settings by GenerateNotifyIconText.
                        string text = e.Args as string;
                        ChangeTrayIconTextLeftBtn(text);
                        break;

                    case LVMVM.MainWindowEventType.ChangeTrayIconTextRightBtn:
                        if (e.Args == null)
                        {
                            break;
                        }
                        string text2 = e.Args as string;
                        ChangeTrayIconTextRightBtn(text2);
                        break;

                    case LVMVM.MainWindowEventType.ChangeNotifyIconMenuText:
                        // Rebuilds the items of the existing menu, so their headers pick up the
                        // current resource strings.
                        ChangeNotifyIconMenu();
                        break;

                    case LVMVM.MainWindowEventType.UpgradeAutoCheck:
                        if (e.Args == null)
                        {
                            break;
                        }

                        bool isAutoCheck;
                        // Parsing ToString accepts both a boxed bool and a "True"/"false" string.
                        // Any other value leaves auto-check unchanged.
                        if (bool.TryParse(e.Args.ToString(), out isAutoCheck))
                        {
                            if (isAutoCheck)
                                Win32UpgradeController.Instance.StartAutoCheck();
                            else
                                Win32UpgradeController.Instance.StopAutoCheck();
                        }

                        break;

                    case LVMVM.MainWindowEventType.CheckForUpdateFromSetting:
                        Win32UpgradeController.Instance.CheckUpdatesManual();
                        break;

                    case LVMVM.MainWindowEventType.HasUnreadMessageChanged:
                        if (e.Args == null)
                        {
                            break;
                        }

                        bool hasUnreadFeedbackMessage;
                        if (bool.TryParse(e.Args.ToString(), out hasUnreadFeedbackMessage))
                        {
                            if (hasUnreadFeedbackMessage)
                            {
                                // The flag is set when true. When false it is cleared, but the XOR
                                // runs only if the flag was set, so it can never turn the flag on.
                                _redCirclePrompt_Source |= LVVM.RedCirclePrompt_Source.OutsideWindow;
                            }
                            else if ((_redCirclePrompt_Source & LVVM.RedCirclePrompt_Source.OutsideWindow) == LVVM.RedCirclePrompt_Source.OutsideWindow)
                            {
                                _redCirclePrompt_Source ^= LVVM.RedCirclePrompt_Source.OutsideWindow;
                            }
                            // Finds the menu item named "settingItem" (set in
                            // SetNotifyIconMenuItem) and turns its prompt adorner on while any
                            // prompt source is set.
                            if (_notifyIconMenu != null && _notifyIconMenu.Items != null)
                            {
                                foreach (var item in _notifyIconMenu.Items)
                                {
                                    var mi = item as MenuItem;
                                    if (mi != null && string.Equals(mi.Name, "settingItem", StringComparison.OrdinalIgnoreCase))
                                    {
                                        mi.SetValue(PromptAdorner.IsPromptEnabledProperty, _redCirclePrompt_Source != LVVM.RedCirclePrompt_Source.None);
                                        break;
                                    }
                                }
                            }
                        }
                        // Runs even when Args did not parse. It reapplies the last status so the
                        // icon matches the new prompt state.
                        ChangeTrayIcon(_trayIconType); //红点
                        break;
                    case LVMVM.MainWindowEventType.ExportFile:
                        // Asks HistoryManager for the recording path of the current meeting item
                        // and opens it with the shell's default handler. An empty or null path
                        // opens nothing.
                        var transFilePath = LVVM.Model.HistoryStore.HistoryManager.Instance.GetRecordingPath(LVVM.ViewModelManager.Instance.TranslateViewModelInstance.ConfigInstance.CurrentNewMeetingItem);
                        if (!string.IsNullOrEmpty(transFilePath))
                        {
                            System.Diagnostics.Process.Start(transFilePath);
                        }
                        break;
                    // These event types are accepted and deliberately do nothing here.
                    case LVMVM.MainWindowEventType.ReplayMainWindow:
                    case LVMVM.MainWindowEventType.RescanDevice:
                    case LVMVM.MainWindowEventType.OpenSelectedLanguageFolder:
                    case LVMVM.MainWindowEventType.AddDicSucceed:
                    default:
                        break;
                }
            }));
        }

        private void OnHasUnreadedMessageHandle(bool hasUnreadFeedbackMessage)
        {
            // Same flag logic as the HasUnreadMessageChanged case, but for the FeedbackWindow
            // source. It also pushes the flag to the settings view model before refreshing the
            // icon.
            if (hasUnreadFeedbackMessage)
            {
                _redCirclePrompt_Source |= LVVM.RedCirclePrompt_Source.FeedbackWindow;
            }
            else if ((_redCirclePrompt_Source & LVVM.RedCirclePrompt_Source.FeedbackWindow) == LVVM.RedCirclePrompt_Source.FeedbackWindow)
            {
                _redCirclePrompt_Source ^= LVVM.RedCirclePrompt_Source.FeedbackWindow;
            }
            if (_notifyIconMenu != null && _notifyIconMenu.Items != null)
            {
                foreach (var item in _notifyIconMenu.Items)
                {
                    var mi = item as MenuItem;
                    if (mi != null && string.Equals(mi.Name, "settingItem", StringComparison.OrdinalIgnoreCase))
                    {
                        mi.SetValue(PromptAdorner.IsPromptEnabledProperty, _redCirclePrompt_Source != LVVM.RedCirclePrompt_Source.None);
                        break;
                    }
                }
            }

            LVVM.ViewModelManager.Instance.SettingViewModelInstance.HasUnReadedMessage = hasUnreadFeedbackMessage;

            ChangeTrayIcon(_trayIconType);
        }

        private async Task<bool> OnCheckFeaturesBeforeExit()
        {
            // Bound to CheckFeaturesBeforeExitEvent. True lets the exit go on, and false stops it
            // when the translation view model refuses to close.
            return await CheckoutBeforeExit();
        }

        private void InitTrayIcon()
        {
            // Safe to call more than once: a second call returns without touching the existing
            // icon or menu.
            Logger.Instance.Info(ClassName, "InitTrayIcon", "Begin", new string[] { });
            if (_trayIcon != null)
            {
                Logger.Instance.Info(ClassName, "InitTrayIcon", "TrayIcon has been initialized, End", new string[] { });
                return;
            }
            // The icon is visible at once, with the current image and tooltip fields.
            _trayIcon = new System.Windows.Forms.NotifyIcon()
            {
                Icon = _notifyIcon_Icon,          // 托盘区域显示的图标
                Visible = true,            // 设置在托盘区域显示图标
                Text = _notifyIcon_Text, // 鼠标指针在图标上时显示的文本
            };
            // The menu is built before the click handler is attached, so a right click can open it
            // straight away.
            InitNotifyIconMenu();
            _trayIcon.BalloonTipShown += (sender, e) => { };
            // This runs on the UI thread for every tray click. While the service is unavailable,
            // its status is refreshed on the thread pool so the click does not wait.
            _trayIcon.MouseClick += (o, e) =>
            {
                try
                {
                    Task.Run(() =>
                    {
                        if (!LVVM.ViewModelManager.Instance.IsVSIAvailable)
                        {
                            VoiceRecognizeController.Instance.UpdateEvritraIdStatus();
                        }
                    });

                    // The comment window is raised on every click, before the left/right decision.
                    LVVM.ViewModel.Feedback.FeedbackRaise.Instance.ShowCommentWindow();
                    if (e.Button == System.Windows.Forms.MouseButtons.Right)
                    {
                        // Despite its name, leftBtnName holds the right-button setting
                        // (CurrentStartItem_RightBtn). Null or empty falls back to Menu, which
                        // opens the context menu.
                        string leftBtnName = LVVM.ViewModelManager.Instance.SettingViewModelInstance?.CurrentStartItem_RightBtn?.Item1;
                        if (string.IsNullOrEmpty(leftBtnName))
                        {
                            leftBtnName = VoiceConstant.Setting_TryToStart.Menu.ToString();
                        }
                        switch (leftBtnName)
                        {
                            case "AiSubtitle":
                                LVVM.ViewModelManager.Instance.ActivateTranscribeMain(LVVM.ViewType.LiveSubtitleWindow);
                                break;
                            case "TranscribeEdit":
                                LVVM.ViewModelManager.Instance.ActivateTranscribeMain(LVVM.ViewType.TranscribeEditWindow);
                                break;
                            case "VoiceToText":
                                try
                                {
                                    System.Diagnostics.Process.Start(Res.ContextMenuItem_FileTransfer_URL);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Instance.Error(ClassName, "SetNotifyIconMenuItem", "Open web translation failed with exception=" + ex.Message + ".", new string[] { });
                                }
                                break;
                            case "StartTranslating":
                                LVVM.ViewModelManager.Instance.ActivateTranscribeMain(LVVM.ViewType.TranslationMainWindow, true);
                                break;
                            case "Menu":
                            default:
                                if (_notifyIconMenu != null)
                                {
                                    // The menu is anchored to a 10x10 rectangle at the icon's
                                    // top-left corner, and PlacementMode.Top opens it above the
                                    // icon. The window is then activated as well.
                                    NativeHelper.RECT iconRect = GetNotifyIconRect();
                                    _notifyIconMenu.PlacementRectangle = new Rect(iconRect.Left, iconRect.Top, 10, 10);
                                    _notifyIconMenu.Placement = PlacementMode.Top;
                                    _notifyIconMenu.IsOpen = true;
                                    this.Activate();
                                }
                                break;
                        }
                    }
                    else if (e.Button == System.Windows.Forms.MouseButtons.Left)
                    {
                        // A left click always opens the translation main window; it does not read
                        // the left-button setting.
                        LVVM.ViewModelManager.Instance.ActivateTranscribeMain(LVVM.ViewType.TranslationMainWindow);
                    }
                }
                catch (Exception ex)
                {
                    // After any failure in the click handler, the menu is set to null and rebuilt.
                    // The null is needed because InitNotifyIconMenu returns early while a menu
                    // exists.
                    Logger.Instance.Error(ClassName, nameof(InitTrayIcon), "MouseClick exception={0}", ex.Message);
                    Logger.Instance.Error(ClassName, nameof(InitTrayIcon), "Reinitialize NotifyIconMenu");
                    _notifyIconMenu = null;
                    InitNotifyIconMenu();
                }
            };
            // Only logs whether the menu was open when this window lost activation.
            Deactivated += (o, e) =>
            {
                Logger.Instance.Info(ClassName, nameof(InitTrayIcon), $"Deactivated, _notifyIconMenu.IsOpen={_notifyIconMenu?.IsOpen}");
            };
            Logger.Instance.Info(ClassName, nameof(InitTrayIcon), "End");
        }




        private async void UpdateTrayIcon()
        {
            // Waits one second, then on the thread pool calls NotifyIcon's non-public
            // UpdateIcon(true) through reflection to re-register the icon with the shell.
            // WindowProc calls this after WM_DISPLAYCHANGE.
            await Task.Delay(1000);
            await Task.Run(() =>
            {
                Logger.Instance.Info(ClassName, "UpdateTrayIcon", "Begin");
                Type type = _trayIcon.GetType();
                BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic; // 实例  私有
                MethodInfo method = type.GetMethod("UpdateIcon", flags);
                method.Invoke(_trayIcon, new object[] { true });
                Logger.Instance.Info(ClassName, "UpdateTrayIcon", "End");
            });
        }

        private void ChangeTrayIcon(LVVM.VSIStatusType iconType)
        {
            // The fields are updated under the lock, and the tray is updated after it. While any
            // prompt source is set, or for any status other than NoSupport, the icon and text keep
            // their earlier values and only _trayIconType changes.
            lock (_changeIconLock)
            {
                _trayIconType = iconType;
                if (_redCirclePrompt_Source == LVVM.RedCirclePrompt_Source.None)
                {
                    if (iconType == LVVM.VSIStatusType.NoSupport)
                    {
                        _notifyIcon_Icon = new Icon($"{AppDomain.CurrentDomain.BaseDirectory}NotifyIcon.ico");
                        _notifyIcon_Text = GenerateNotifyIconText();
                        Logger.Instance.Info(ClassName, "ChangeTrayIcon", $"GenerateNotifyIconText, _notifyIcon_Text={_notifyIcon_Text}.", new string[] { });
                    }
                }
            }

            if (_trayIcon != null)
            {
                _trayIcon.Icon = _notifyIcon_Icon;
                // The WinForms NotifyIcon rejects tooltip text of 64 characters or more. Longer
                // text is replaced with ContextMenu_Title, not cut, and the field keeps the
                // replacement.
                if (_notifyIcon_Text.Length > 63)
                {
                    _notifyIcon_Text = Res.ContextMenu_Title;
                    Logger.Instance.Info(ClassName, "ChangeTrayIcon", $"_notifyIcon_Text.Length > 63, reset _notifyIcon_Text={_notifyIcon_Text}.", new string[] { });
                }
                _trayIcon.Text = _notifyIcon_Text;
            }
        }

        private string GenerateNotifyIconText()
        {
            // Priority order: an unavailable service gives the offline title, a microphone that is
            // off gives the microphone title, and only then is a title built from the button
            // settings.
            Logger.Instance.Info(ClassName, "GenerateNotifyIconText", $"IsVSIAvailable={LVVM.ViewModelManager.Instance.IsVSIAvailable}, " +
                $"IsMicrophoneOn={LVVM.ViewModelManager.Instance.IsMicrophoneOn}.", new string[] { });
            string text;
            if (!LVVM.ViewModelManager.Instance.IsVSIAvailable)
            {
                text = Res.ContextMenu_Title_Offline;
                return text;
            }
            else if (!LVVM.ViewModelManager.Instance.IsMicrophoneOn)
            {
                text = Res.ContextMenu_Title_MicrophoneUnavailable;
                return text;
            }
            string iconText_LeftBtn;
            // A missing settings view model or start item falls back to Menu through the
            // null-conditional chain, just like an empty name.
            string leftBtnName = LVVM.ViewModelManager.Instance.SettingViewModelInstance?.CurrentStartItem?.Item1;
            if (string.IsNullOrEmpty(leftBtnName))
            {
                leftBtnName = VoiceConstant.Setting_TryToStart.Menu.ToString();
            }
            switch (leftBtnName)
            {
                case "AiSubtitle":
                    iconText_LeftBtn = Res.ContextMenuItem_AiSubtitle;
                    break;
                case "TranscribeEdit":
                    iconText_LeftBtn = Res.ContextMenuItem_TranscribeEdit;
                    break;
                case "VoiceToText":
                    iconText_LeftBtn = Res.ContextMenuFileTransfer;
                    break;
                case "StartTranslating":
                    iconText_LeftBtn = Res.ContextMenuItem_StartTranslating;
                    break;
                case "Menu":
                default:
                    iconText_LeftBtn = Res.ContextMenu_Title_Menu;
                    break;
            }
            Logger.Instance.Info(ClassName, "GenerateNotifyIconText", "iconText_LeftBtn=" + iconText_LeftBtn + ".", new string[] { });
            string iconText_RightBtn;
            string rightBtnName = LVVM.ViewModelManager.Instance.SettingViewModelInstance?.CurrentStartItem_RightBtn?.Item1;
            if (string.IsNullOrEmpty(rightBtnName))
            {
                rightBtnName = VoiceConstant.Setting_TryToStart.Menu.ToString();
            }
            switch (rightBtnName)
            {
                case "AiSubtitle":
                    iconText_RightBtn = Res.ContextMenuItem_AiSubtitle;
                    break;
                case "TranscribeEdit":
                    iconText_RightBtn = Res.ContextMenuItem_TranscribeEdit;
                    break;
                case "VoiceToText":
                    iconText_RightBtn = Res.ContextMenuFileTransfer;
                    break;
                case "StartTranslating":
                    iconText_RightBtn = Res.ContextMenuItem_StartTranslating;
                    break;
                case "Menu":
                default:
                    iconText_RightBtn = Res.ContextMenu_Title_Menu;
                    break;
            }
            Logger.Instance.Info(ClassName, "GenerateNotifyIconText", "iconText_RightBtn=" + iconText_RightBtn + ".", new string[] { });
            string lpre = "";
            string rpre = "";
            // Matches exact culture names. The listed Chinese names and the six other listed
            // cultures get only the application name. Every other culture, such as en-US or zh-TW,
            // gets three lines: name, "L: " plus left label, and "R: " plus right label.
            switch (LVC.CultureInfoManager.CurrentUICulture.ToString())
            {
                case "zh-CN":
                case "zh-Hans":
                    {
                        text = Res.ApplicationName;
                        break;
                    }
                case "ja-JP":
                case "de-DE":
                case "es-MX":
                case "fr-FR":
                case "it-IT":
                case "pt-PT":
                    {
                        text = Res.ApplicationName;
                        break;
                    }
                default:
                    lpre = "L: ";
                    rpre = "R: ";
                    iconText_LeftBtn = lpre + iconText_LeftBtn;
                    iconText_RightBtn = rpre + iconText_RightBtn;
                    // Example: with left set to Menu and right set to AiSubtitle, the result is
                    // the application name, then "L: " plus ContextMenu_Title_Menu, then "R: "
                    // plus ContextMenuItem_AiSubtitle, split by newlines. The 63-character check
                    // in the callers often applies to this form.
                    text = Res.ApplicationName + "\n" + iconText_LeftBtn + "\n" + iconText_RightBtn;
                    break;
            }
            return text;
        }

        private void ChangeTrayIconTextLeftBtn(string text)
        {
            // The text parameter is not read; the tooltip is rebuilt from the current settings.
            // ChangeTrayIconTextRightBtn does the same.
            _notifyIcon_Text = GenerateNotifyIconText();
            Logger.Instance.Info(ClassName, "ChangeTrayIconTextLeftBtn", $"GenerateNotifyIconText, _notifyIcon_Text={_notifyIcon_Text}.", new string[] { });
            if (_trayIcon != null)
            {
                if (_notifyIcon_Text.Length > 63)
                {
                    _notifyIcon_Text = Res.ContextMenu_Title;
                    Logger.Instance.Info(ClassName, "ChangeTrayIconTextLeftBtn", $"_notifyIcon_Text.Length > 63, reset _notifyIcon_Text={_notifyIcon_Text}.", new string[] { });
                }
                _trayIcon.Text = _notifyIcon_Text;
            }
        }

        private void ChangeTrayIconTextRightBtn(string text)
        {
            // Unlike ChangeTrayIcon, this regenerates the text whatever the status or prompt state
            // is.
            _notifyIcon_Text = GenerateNotifyIconText();
            Logger.Instance.Info(ClassName, "ChangeTrayIconTextRightBtn", $"GenerateNotifyIconText, _notifyIcon_Text={_notifyIcon_Text}.", new string[] { });
            if (_trayIcon != null)
            {
                if (_notifyIcon_Text.Length > 63)
                {
                    _notifyIcon_Text = Res.ContextMenu_Title;
                    Logger.Instance.Info(ClassName, "ChangeTrayIconTextRightBtn", $"_notifyIcon_Text.Length > 63, reset _notifyIcon_Text={_notifyIcon_Text}.", new string[] { });
                }
                _trayIcon.Text = _notifyIcon_Text;
            }
        }

        private void InitNotifyIconMenu()
        {
            Logger.Instance.Info(ClassName, "InitNotifyIconMenu", "Begin", new string[] { });
            // Builds the menu only when none exists. ChangeNotifyIconMenu instead rebuilds the
            // items of the existing menu.
            if (_notifyIconMenu != null)
            {
                Logger.Instance.Info(ClassName, "InitNotifyIconMenu", "NotifyIconMenu has been initialized, End", new string[] { });
                return;
            }
            SetNotifyIconMenuItem();
            Logger.Instance.Info(ClassName, "InitNotifyIconMenu", "End", new string[] { });
        }

        private void ChangeNotifyIconMenu()
        {
            SetNotifyIconMenuItem();
        }

        private async void StopTask()
        {
            // Exit flow of the Exit menu item. An unfinished translation must agree through
            // WillCloseWindow. Recording is checked only when translation has ended, and if
            // stopping fails to clear IsRecording, the exit is abandoned.
            if (!LVVM.ViewModelManager.Instance.TranslateViewModelInstance.IsTranslateEnd)
            {
                if (!await LVVM.ViewModelManager.Instance.TranslateViewModelInstance.WillCloseWindow())
                {
                    return;
                }
            }
            else if (LVVM.ViewModelManager.Instance.RecorderViewModelInstance.IsRecording)
            {
                LVVM.ViewModelManager.Instance.RecorderViewModelInstance.StopRecordingCommand.Execute(null);
                if (LVVM.ViewModelManager.Instance.RecorderViewModelInstance.IsRecording)
                {
                    return;
                }
            }

            // Runs only after the checks above pass. It stores the playback file, resets the audio
            // and clears the subtitle flag before the application shuts down.
            LVVM.ViewModelManager.Instance.TranslatePalyBackViewModelInstance.StoreFile(false);
            LVVM.ViewModelManager.Instance.TranslatePalyBackViewModelInstance.ResetAudio();

            LVVM.ViewModelManager.Instance.TranslateViewModelInstance.SubtitleWindowOpen = false;
            System.Windows.Application.Current.Shutdown();
        }

        private void SetNotifyIconMenuItem()
        {
            Logger.Instance.Info(ClassName, "SetNotifyIconMenuItem", "Begin", new string[] { });
            if (_notifyIconMenu == null)
            {
                // The menu object is created once. Later calls only replace its items.
                _notifyIconMenu = new VoiceContextMenu();
                // FindResource throws when the key is missing, so every style key used here must
                // exist in the window's resources.
                _notifyIconMenu.Style = FindResource("ContextMenuStyle") as Style;
                _notifyIconMenu.StaysOpen = true;
                _notifyIconMenu.FontFamily = new FontFamily("Microsoft YaHei");
                _notifyIconMenu.Opened += (sender, e) =>
                {
                };
            }
            // Clearing first means repeated calls replace the five items instead of adding more.
            // Example: two calls still leave five items, with TabIndex 1 to 5.
            _notifyIconMenu.Items.Clear();
            int Index = 0;


            MenuItem titleItem = new MenuItem();
            titleItem.TabIndex = ++Index;
            titleItem.Style = this.FindResource("ContextMenuTranscribeEditStyle_Meeting") as Style;
            titleItem.Header = Res.ContextMenuItem_Meeting;
            titleItem.Click += (d, e) =>
            {
                LVVM.ViewModelManager.Instance.ActivateMeetingAssistantMain(LVVM.ViewType.HomeView);
            };
            _notifyIconMenu.Items.Add(titleItem);

            MenuItem titleItem2 = new MenuItem();
            titleItem2.TabIndex = ++Index;
            titleItem2.Style = this.FindResource("ContextMenuTranscribeEditStyle_Record") as Style;
            titleItem2.Header = Res.ContextMenuItem_Record;
            titleItem2.Click += (d, e) =>
            {
                LVVM.ViewModelManager.Instance.ActivateMeetingAssistantMain(LVVM.ViewType.Message);
            };
            _notifyIconMenu.Items.Add(titleItem2);

            MenuItem titleItem3 = new MenuItem();
            titleItem3.TabIndex = ++Index;
            titleItem3.Style = this.FindResource("ContextMenuTranscribeEditStyle_Device") as Style;
            titleItem3.Header = Res.ContextMenuItem_Device;
            titleItem3.Click += (d, e) =>
            {
                LVVM.ViewModelManager.Instance.ActivateMeetingAssistantMain(LVVM.ViewType.DeviceView);
            };
            _notifyIconMenu.Items.Add(titleItem3);

            MenuItem titleItem4 = new MenuItem();
            titleItem4.TabIndex = ++Index;
            // Only this item gets a Name. The unread-message handlers find it by this name to
            // switch the red-dot prompt.
            titleItem4.Name = "settingItem";
            titleItem4.Style = this.FindResource("ContextMenuTranscribeEditStyle_Setting") as Style;
            titleItem4.Header = Res.ContextMenuItem_Setting;
            titleItem4.Click += (d, e) =>
            {
                LVVM.ViewModelManager.Instance.ActivateMeetingAssistantMain(LVVM.ViewType.SettingView);
            };
            _notifyIconMenu.Items.Add(titleItem4);

            MenuItem exitItem = new MenuItem();
            exitItem.TabIndex = ++Index;
            exitItem.Style = this.FindResource("ContextMenuTranscribeEditStyle_Exit") as Style;
            exitItem.Header = Res.ContextMenuItem_AppExit;
            exitItem.Click += (d, e) =>
            {
                // Exit goes through StopTask, which can still stop the exit.
                StopTask();
            };
            _notifyIconMenu.Items.Add(exitItem);

            Logger.Instance.Info(ClassName, "SetNotifyIconMenuItem", "End", new string[] { });
        }

        private void RemoveIconOnExit()
        {
            // The icon is cleared, hidden and disposed, then the field is set to null so the
            // methods that check for null skip it.
            if (_trayIcon != null)
            {
                _trayIcon.Icon = null;
                _trayIcon.Visible = false;
                _trayIcon.Dispose();
                _trayIcon = null;
            }
        }



        private async Task<bool> CheckoutBeforeExit()
        {
            Logger.Instance.Info(ClassName, "CheckoutBeforeExit", "Begin.", new string[] { });
            // Defaults to true, so exit goes ahead when there is no translation view model. It
            // returns false only when WillCloseWindow refuses.
            bool result = true;
            if (LVVM.ViewModelManager.Instance.TranslateViewModelInstance != null)
            {
                result = await LVVM.ViewModelManager.Instance.TranslateViewModelInstance.WillCloseWindow();
                if (!result)
                {
                    Logger.Instance.Info(ClassName, "CheckoutBeforeExit", "Closed process terminated by Translator window", new string[] { });
                }
            }
            Logger.Instance.Info(ClassName, "CheckoutBeforeExit", "End.", new string[] { });
            return result;
        }

        private async void CloseManual()
        {
            // Close runs only after the check passes, and it starts OnClosing and OnClosed.
            if (!await CheckoutBeforeExit())
            {
                Logger.Instance.Error(ClassName, nameof(CloseManual), "Closed process terminated", new string[] { });
                return;
            }
            Close();
        }

        /// <summary>
        /// 修改右键菜单动画弹出方式
        /// </summary>
        private void InitAlignmentLeft()
        {
            // When the system value is false, true is written into SystemParameters' private
            // static _menuDropAlignment field through reflection. Only this process's managed
            // value changes, not the operating-system setting.
            bool _menuDropAlignment = SystemParameters.MenuDropAlignment;
            if (!_menuDropAlignment)
            {
                Type t = typeof(SystemParameters);
                FieldInfo field = t.GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
                field.SetValue(null, true);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // This is the first point where the window handle exists, so the message hook and the
            // power registrations are set up here rather than in the constructor.
            base.OnSourceInitialized(e);

            IntPtr handle = new WindowInteropHelper(this).Handle;
            HwndSource source = HwndSource.FromHwnd(handle);
            source.AddHook(WindowProc);

            WindowHelper.HideInTaskView(this);


            // The registered power-setting and suspend/resume notifications arrive as
            // WM_POWERBROADCAST and are passed on from WindowProc.
            NativeHelper.RegisterPowerSettingNotification(handle, ref NativeHelper.GUID_MONITOR_POWER_ON, NativeHelper.DEVICE_NOTIFY_WINDOW_HANDLE);
            NativeHelper.RegisterSuspendResumeNotification(handle, NativeHelper.DEVICE_NOTIFY_WINDOW_HANDLE); // 挂起和关闭时调用
        }

        protected override void OnClosed(EventArgs e)
        {
            Logger.Instance.Info(ClassName, nameof(OnClosed), "Invoke");
            base.OnClosed(e);
            // AppExit runs on the thread pool without being awaited, and Shutdown follows at once.
            _ = Task.Run(() =>
            {
                LVC.LUDP.LudpWapper.Instance.AppExit();
            });
            Logger.Instance.Info(ClassName, nameof(OnClosed), "Begin, Shutdown(Actual execution)");
            System.Windows.Application.Current.Shutdown();
            Logger.Instance.Info(ClassName, nameof(OnClosed), "End, Shutdown(Actual execution)");
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            Logger.Instance.Info(ClassName, "OnClosing", "Begin");
            // The tray icon is removed first, then UnInitial tears down the managers and
            // subscriptions. All of this happens before base.OnClosing raises Closing, and this
            // override never sets e.Cancel.
            RemoveIconOnExit();
            UnInitial();
            base.OnClosing(e);
            Logger.Instance.Info(ClassName, "OnClosing", "End");
        }

        private void OnDpiChanged(object sender, DpiChangedEventArgs e)
        {
            // Passes the new horizontal DPI scale to the monitor state manager; the vertical scale
            // is not used.
            Logger.Instance.Info(ClassName, "OnDpiChanged", $"OldDpiScale={e.OldDpi.DpiScaleX}. NewDpiScale={e.NewDpi.DpiScaleX}.", new string[] { });
            LVMVMM.Instance.OnDPIChanged((float)e.NewDpi.DpiScaleX);
        }

        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The method is static, so it reaches the window through
            // Application.Current.MainWindow. It always returns zero and never sets handled, so
            // every message still gets default processing.
            switch (msg)
            {
                case NativeHelper.WM_DISPLAYCHANGE:/*窗口分辨率\边缘有变化时：如果在边缘将窗口拖出，或将窗口拖回，这里肯定有响应*/
                    // The low word of lParam is the width and the high word is the height.
                    // Example: 1920x1080 arrives as 0x04380780, giving width 0x0780 = 1920 and
                    // height 0x0438 = 1080.
                    int width = lParam.ToInt32() & 0xffff;
                    int height = lParam.ToInt32() >> 16;
                    LVMVMM.Instance.OnDisplayChanged(width, height);
                    (Application.Current.MainWindow as MainWindow)?.UpdateTrayIcon();
                    break;
                case NativeHelper.WM_DPICHANGED:/*窗口分辨率有变化时：这里有响应*/
                    // The low word of wParam is the new horizontal DPI, and dividing by 96 gives
                    // the scale. Example: 144 gives 1.5.
                    var iDpiRet = (wParam.ToInt32() & 0xffff) / 96.0f;
                    LVMVMM.Instance.OnDPIChanged(iDpiRet);
                    break;
                case NativeHelper.WM_HOTKEY:
                    // Hotkey messages are only logged here and do nothing else.
                    LVC.Logger.Instance.Info(ClassName, "WindowProc", "Receive Hotkey={0}", wParam.ToInt32());
                    if (wParam.ToInt32() == 0x123) // 软键被按住
                    {
                        LVC.Logger.Instance.Info(ClassName, "WindowProc", "Receive Software Hotkey");
                    }
                    break;
                case NativeHelper.WM_COPYDATA:
                    // The copied data is valid only while this message is being processed, so it
                    // is read into a string here. Parsing then moves to the thread pool so the
                    // sending process is released quickly.
                    string ret = NativeHelper.PraseMessage(lParam);
                    LVC.Logger.Instance.Info(ClassName, "WindowProc", "Receive WM_COPYDATA={0}", ret);
                    _ = Task.Run(() =>
                    {
                        LVVM.ViewModelManager.Instance.ParseCommandLineArg(ret);
                    });
                    break;
                case NativeHelper.WM_POWERBROADCAST:
                    // wParam is the power event code. lParam is passed on unchanged for the view
                    // model to read.
                    LVVM.ViewModelManager.Instance.OnPowerEvent((int)wParam, lParam);
                    break;
            }
            return IntPtr.Zero;
        }

        private void ShowNotifyIconContextMenu()
        {
            try
            {
                Logger.Instance.Info(ClassName, "ShowNotifyIconContextMenu", "Begin.", new string[] { });
                // InitTrayIcon builds the icon and the menu if they are missing. The null check
                // then covers a menu that could not be built. Every exception is only logged.
                InitTrayIcon();
                if (_notifyIconMenu == null)
                {
                    Logger.Instance.Error(ClassName, "ShowNotifyIconContextMenu", "Failed to initialize TrayIconMenu.", new string[] { });
                    return;
                }
                NativeHelper.RECT iconRect = GetNotifyIconRect();
                var ddd = LVVM.MonitorScaleManager.GetDPIScale();
                _notifyIconMenu.PlacementRectangle = new Rect(iconRect.Left, iconRect.Top, 10, 10);
                Logger.Instance.Info(ClassName, "ShowNotifyIconContextMenu", "GetNotifyIconRect result left is {0}, top is {1}", iconRect.Left, iconRect.Top);
                _notifyIconMenu.Placement = PlacementMode.Top;
                _notifyIconMenu.IsOpen = true;
                this.Activate();
                Logger.Instance.Info(ClassName, "ShowNotifyIconContextMenu", "End", new string[] { });
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ShowNotifyIconContextMenu", "Failed for {0}", ex.Message);
            }
        }

        public LVC.NativeHelper.RECT GetNotifyIconRect()
        {
            LVC.NativeHelper.RECT r = new LVC.NativeHelper.RECT();
            // Iconrect needs this window's handle, so calls from other threads are sent to the
            // dispatcher synchronously, and the result is read after Invoke returns.
            if (this.Dispatcher.CheckAccess())
            {
                r = Iconrect();
            }
            else
            {
                this.Dispatcher.Invoke(() =>
               {
                   r = Iconrect();
               });
            }
            return r;
        }

        private LVC.NativeHelper.RECT Iconrect()
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            LVC.NativeHelper.RECT iconLocation = new LVC.NativeHelper.RECT();
            NOTIFYICONIDENTIFIER nid = new NOTIFYICONIDENTIFIER();
            // cbSize must equal the marshaled size of the structure. The owner handle and id come
            // from NotifyIcon's private fields through GetHandle and GetId.
            nid.cbSize = (uint)Marshal.SizeOf(nid.GetType());
            nid.hWnd = GetHandle();
            nid.uID = GetId();
            Shell_NotifyIconGetRect(ref nid, out iconLocation);
            return iconLocation;
        }

        private IntPtr GetHandle()
        {
            //获取hwnd为NotifyIcon的一个私有字段.
            System.Reflection.FieldInfo hwndField = typeof(System.Windows.Forms.NotifyIcon).GetField("window", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (hwndField == null)
            {
                throw new InvalidOperationException("[Useful error message]");
            }
            System.Windows.Forms.NativeWindow hwnd = hwndField.GetValue(_trayIcon) as System.Windows.Forms.NativeWindow;
            if (hwnd == null)
            {
                throw new InvalidOperationException("[Useful error message]");
            }
            return hwnd.Handle;
        }

        private int GetId()
        {
            // Reads the private "id" field. The unboxing cast requires it to be a boxed int.
            System.Reflection.FieldInfo idField = typeof(System.Windows.Forms.NotifyIcon).GetField("id", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (idField == null)
            {
                throw new InvalidOperationException("[Useful error message]");
            }
            return (int)idField.GetValue(_trayIcon);
        }

        private void OnCloseViewEvent(LVVM.Model.CloseViewEventArgs obj)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Logger.Instance.Info(ClassName, nameof(OnCloseViewEvent), "Begin");
                // Only SubtitleWindow is handled. Hiding keeps the instance, so ShowSubtitleWindow
                // reuses it.
                if (obj.CloseView == LVVM.ViewType.SubtitleWindow)
                {
                    if (_subtitleWindow != null)
                        _subtitleWindow.Hide();
                }
                Logger.Instance.Info(ClassName, nameof(OnCloseViewEvent), "End");
            }));
        }

        private void OnChangeViewEvent(LVVM.Model.ChangeViewEventArgs args)
        {
            // The switch is queued with BeginInvoke, so the "End" log below is usually written
            // before the view change runs. Exceptions inside the queued work are caught and logged
            // there.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Logger.Instance.Info(ClassName, nameof(OnChangeViewEvent), "begin and to viewtype is {0}", args.ToView);
                try
                {
                    switch (args.ToView)
                    {
                        case LVVM.ViewType.SubtitleWindow:
                            ShowSubtitleWindow();
                            break;
                        case LVVM.ViewType.ReadyView:
                            // ReadyView opens the subtitle window and, when IsStartTranslating is
                            // set, starts transcription or translation as IsTranslation chooses.
                            ShowSubtitleWindowDirectly(LVVM.ViewType.TranslationMainWindow, args.IsStartTranslating, args.IsTranslation);
                            break;
                        case LVVM.ViewType.HomeView:
                            ShowMeetingAssistantMainWindow(LVVM.ViewType.HomeView);
                            break;
                        case LVVM.ViewType.Message:
                            ShowMeetingAssistantMainWindow(LVVM.ViewType.Message);
                            break;
                        case LVVM.ViewType.DeviceView:
                            ShowMeetingAssistantMainWindow(LVVM.ViewType.DeviceView);
                            break;
                        case LVVM.ViewType.SettingView:
                            ShowMeetingAssistantMainWindow(LVVM.ViewType.SettingView);
                            break;
                        case LVVM.ViewType.None:
                            break;
                        default:
                            Logger.Instance.Info(ClassName, nameof(OnChangeViewEvent), "ShowMeetingAssistantMainWindow start");
                            // Any view type not listed falls back to HomeView, while None does
                            // nothing.
                            ShowMeetingAssistantMainWindow(LVVM.ViewType.HomeView);
                            Logger.Instance.Info(ClassName, nameof(OnChangeViewEvent), "ShowMeetingAssistantMainWindow end");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, nameof(OnChangeViewEvent), "Failed for {0}", ex.Message);
                }
            }));
            Logger.Instance.Info(ClassName, nameof(OnChangeViewEvent), "End");
        }

        private void SelectMenu(LVVM.ViewType viewType)
        {
            // Maps a view type to a menu option of the meeting assistant window. Unlisted types
            // leave the selection unchanged.
            switch (viewType)
            {
                case LVVM.ViewType.HomeView:
                    _meetingAssistantWindow.SelectMenu(MeetingAssistantWindow.MenuOption.Meeting);
                    break;
                case LVVM.ViewType.Message:
                    _meetingAssistantWindow.SelectMenu(MeetingAssistantWindow.MenuOption.Record);
                    break;
                case LVVM.ViewType.DeviceView:
                    _meetingAssistantWindow.SelectMenu(MeetingAssistantWindow.MenuOption.Device);
                    break;
                case LVVM.ViewType.SettingView:
                    _meetingAssistantWindow.SelectMenu(MeetingAssistantWindow.MenuOption.Setting);
                    break;
                case LVVM.ViewType.SmartKeyView:
                    _meetingAssistantWindow.SelectMenu(MeetingAssistantWindow.MenuOption.NoChange);
                    break;
                default:
                    break;
            }
        }

        private void EnterFunctionWindow(LVVM.MainViewType viewType)
        {
            // Same lazy creation as ShowMeetingAssistantMainWindow, but here the window is only
            // made visible and is not activated or centered.
            if (_meetingAssistantWindow == null)
            {
                _meetingAssistantWindow = new MeetingAssistantWindow();
                _meetingAssistantWindow.ExecuteSmartKey -= _meetingAssistantWindow_ExecuteSmartKey;
                _meetingAssistantWindow.ExecuteSmartKey += _meetingAssistantWindow_ExecuteSmartKey;
            }

            _meetingAssistantWindow.Visibility = Visibility.Visible;
            _meetingAssistantWindow.ShowInTaskbar = true;
            if (viewType == LVVM.MainViewType.Task)
            {
                // Task view starts recording, with true as the command parameter.
                LVVM.ViewModelManager.Instance.MainEnterViewModelInstance.StartRecordingCommand.Execute(true);
            }
        }

        private void _meetingAssistantWindow_ExecuteSmartKey(MsgWnd.SmartKeyAction obj)
        {
            // The request is replayed on the UI thread as a short press. Monitor locks can be
            // re-entered on the same thread, so a nested call there does not deadlock.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                lock (_smartKeyLock)
                {
                    Instance_ESmartKeyEvent(obj, false);
                }
            });
        }

        private void ShowMeetingAssistantMainWindow(LVVM.ViewType viewType)
        {
            // Creates the window once; removing before adding keeps a single ExecuteSmartKey
            // subscription.
            if (_meetingAssistantWindow == null)
            {
                _meetingAssistantWindow = new MeetingAssistantWindow();
                _meetingAssistantWindow.ExecuteSmartKey -= _meetingAssistantWindow_ExecuteSmartKey;
                _meetingAssistantWindow.ExecuteSmartKey += _meetingAssistantWindow_ExecuteSmartKey;
            }

            // The page is selected before the window is shown, so it opens on the requested page.
            SelectMenu(viewType);

            _meetingAssistantWindow.Visibility = Visibility.Visible;
            _meetingAssistantWindow.ShowInTaskbar = true;
            _meetingAssistantWindow.Show();
            _meetingAssistantWindow.Activate();
            // A minimized window is restored before being centered on screen.
            if (_meetingAssistantWindow.WindowState == WindowState.Minimized)
            {
                _meetingAssistantWindow.WindowState = WindowState.Normal;
            }
            _meetingAssistantWindow.SetWindowCenterScreen();
            // Turning Topmost on and straight off again brings the window in front of other
            // windows without keeping it on top.
            _meetingAssistantWindow.Topmost = true;
            _meetingAssistantWindow.Topmost = false;
        }

        private void ShowSubtitleWindow()
        {
            // Reuses the hidden instance when there is one. Setting Normal restores it if it was
            // minimized.
            if (_subtitleWindow == null)
            {
                _subtitleWindow = new SubtitleWindow();
            }
            _subtitleWindow.Show();
            _subtitleWindow.WindowState = WindowState.Normal;
            _subtitleWindow.Activate();
        }

        private void _subtitleWindow_Closed(object sender, EventArgs e)
        {
        }

        private void ShowSubtitleWindowDirectly(LVVM.ViewType viewType, bool isStart = false, bool isTranslation = true)
        {
            // The viewType argument is not read here. isStart decides whether transcription
            // starts, and isTranslation whether it translates.
            ShowSubtitleWindow();
            if (isStart)
            {
                LVVM.ViewModelManager.Instance.MainEnterViewModelInstance.SmartKeyStartTrans(isTranslation);
            }
        }
    }
}
