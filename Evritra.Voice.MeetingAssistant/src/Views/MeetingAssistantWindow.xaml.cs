using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Shell;
using System.Windows.Threading;
using Evritra.Voice.Common;
using Evritra.Voice.Common.LUDP;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.MeetingAssistant.Controls;
using Evritra.Voice.MeetingAssistant.Device;
using Evritra.Voice.MeetingAssistant.Upgrade;
using Evritra.Voice.MeetingAssistant.Views.DeviceView;
using Evritra.Voice.MeetingAssistant.Views.MeetingRecords;
using Evritra.Voice.MeetingAssistant.Views.MeetingViews;
using Evritra.Voice.MeetingAssistant.Views.MessageDialog;
using Evritra.Voice.MeetingAssistant.Views.PersonalView;
using Evritra.Voice.MeetingAssistant.Views.SettingViews;
using Evritra.Voice.Notification;
using Evritra.Voice.VoiceEngine;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel;
using Evritra.Voice.VoiceViewModel.ViewModel.common;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Evritra.Voice.MeetingAssistant.Views
{
  public class MeetingAssistantWindow : Window, IComponentConnector
  {
    private static readonly string ClassName = "MainWindow";
    private static bool _isWebViewEnvironmentSet = false;
    private static bool historyLoaded = false;
    private static bool cuiTokenChanged = false;
    private static bool isFirst = true;
    private static bool isAnonymousLogin = false;

    private MeetingAssistantViewModel _viewModel;
    private MainViewType _mainViewType;
    private MainViewType _bakeViewType;
    private bool _autoToRecordMenu;
    private CustomMessageDialog dialogPurchaseNoWait;
    private bool _isInPopAccountInfoArea;
    private string _UserDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Evritra\\WellaRel Meeting Assistant";

    internal WindowChrome Chrome;
    internal Grid LeftMenu;
    internal Popup PopAccountInfo;
    internal ImgButton BtnToUserInfo;
    internal Ellipse ImgHeaderCircle;
    internal Ellipse ImgHeader;
    internal ImgRadioButton rbMenuMeeting;
    internal ImgRadioButton rbMenuRecords;
    internal ImgRadioButton rbMenuDevice;
    internal ImgRadioButton rbMenuSetting;
    internal Grid MainContentViewGrid;
    internal MainEnterView MainEnterView;
    internal RecorderView RecorderView;
    internal TranslateView TranslateView;
    internal MeetingRecordsView RecordsView;
    internal global::Evritra.Voice.MeetingAssistant.Views.DeviceView.DevicesView DeviceView;
    internal global::Evritra.Voice.MeetingAssistant.Views.PersonalView.PersonalView PersonalView;
    internal TranslatePlayBackView TranslatePlayBackView;
    internal SettingView SettingView;
    internal ImgButton IconMin;
    internal ImgButton IconMax;
    internal ImgButton IconClose;
    internal Border bdMask;
    internal Border WebViewGrid;
    internal WebView2 WebView;
    private bool _contentLoaded;

    public delegate void EnterSubView(MainViewType obj);

    public static event EnterSubView EEnterSubView;

    public event Action<MsgWnd.SmartKeyAction> ExecuteSmartKey;

    public enum MenuOption
    {
      Meeting = 0,
      Record = 1,
      Device = 2,
      Setting = 3,
      Exit = 4,
      NoChange = 5,
    }

    public MeetingAssistantWindow()
    {
      Logger.Instance.Info(ClassName, "MeetingAssistantWindow Initial");
      InitializeComponent();
      ViewModelManager.Instance.MeetingAssistantViewModelInstance.IsMaskVisible = Visibility.Collapsed;
      _viewModel = ViewModelManager.Instance.MeetingAssistantViewModelInstance;
      this.DataContext = _viewModel;
      rbMenuMeeting.IsChecked = true;
      _viewModel.CurrentViewType = MainViewType.MainEnterView;
      _mainViewType = _viewModel.CurrentViewType;
      _bakeViewType = _viewModel.CurrentViewType;
      ViewModelManager.Instance.MainEnterViewModelInstance.EnterSpecificView -= EnterView;
      ViewModelManager.Instance.MainEnterViewModelInstance.EnterSpecificView += EnterView;
      ViewModelManager.Instance.ShowMessageDialogEvent -= OnShowMessageDialog;
      ViewModelManager.Instance.ShowMessageDialogEvent += OnShowMessageDialog;
      VoiceViewModel.Common.ClientMessageController.Instance.Initial();
      _viewModel.NickNameChanged += _viewModel_NickNameChanged;
      if (!Win32UpgradeController.Instance.IsInitialized)
      {
        Win32UpgradeController.Instance.UpgradeEvent += OnFindNewVersion;
        Win32UpgradeController.Instance.CancelUpgradeEvent += ONCancelUpgrade;
        Win32UpgradeController.Instance.Initial();
        Win32UpgradeController.Instance.StartAutoCheck();
      }
      EvritraIDManager.Instance.SubscribeCallbackEvent(new Action<int>(OnEvritraIDSwitch));
      Logger.Instance.Info(ClassName, "After MeetingAssistantWindow Initial");
    }

    public void SelectMenu(MenuOption option)
    {
      Application.Current.Dispatcher.Invoke(new Action(() =>
      {
        switch (option)
        {
          case MenuOption.Meeting:
            rbMenuMeeting.IsChecked = true;
            break;
          case MenuOption.Record:
            rbMenuRecords.IsChecked = true;
            break;
          case MenuOption.Device:
            rbMenuDevice.IsChecked = true;
            Task.Run(() => LudpWapper.Instance.DeviceEnter());
            break;
          case MenuOption.Setting:
            rbMenuSetting.IsChecked = true;
            Task.Run(() => LudpWapper.Instance.SettingsEnter());
            break;
          case MenuOption.NoChange:
            if (rbMenuMeeting.IsChecked.Value)
            {
              rbMenuMeeting.IsChecked = true;
            }
            if (rbMenuRecords.IsChecked.Value)
            {
              rbMenuRecords.IsChecked = true;
            }
            if (rbMenuDevice.IsChecked.Value)
            {
              rbMenuDevice.IsChecked = true;
            }
            if (rbMenuSetting.IsChecked.Value)
            {
              rbMenuSetting.IsChecked = true;
            }
            break;
          default:
            break;
        }
      }));
    }

    private void OnEvritraIDSwitch(int code)
    {
      SelectMenu(MenuOption.Meeting);
      if (code == 1)
      {
        LudpWapper.Instance.AccountLogin();
        return;
      }
      LudpWapper.Instance.AccountLogout();
    }

    private void HistoryLoaded()
    {
      historyLoaded = true;
      GotoFunctionBySmartKey();
    }

    private void Instance_ECUITokenChanged(bool isAnonymous, string cuiToken)
    {
      isAnonymousLogin = isAnonymous;
      if (!isAnonymous)
      {
        Task.Run(async () =>
        {
          try
          {
            await BalanceManager.Instance.GetAvailableTimeAsync(true);
            if (BalanceManager.Instance.CurrentAccount?.AllBalanceValue > 300)
            {
              ViewModelManager.Instance.TranslateViewModelInstance.ResetLowBalance();
            }
          }
          catch (Exception ex)
          {
            Logger.Instance.Error(ClassName, "ECUITokenChanged", "Failed for {0}", ex.Message);
          }
          cuiTokenChanged = true;
          GotoFunctionBySmartKey();
        });
        return;
      }
      cuiTokenChanged = true;
      GotoFunctionBySmartKey();
    }

    private void GotoFunctionBySmartKey()
    {
      if (historyLoaded && cuiTokenChanged && isFirst)
      {
        if (WindowHelper.IsAppStartBySmartKey())
        {
          WindowHelper.SetAppStartArgs(false);
          Logger.Instance.Debug(ClassName, "SmartKey invoke");
          string action = MeetingAssistantSetting.Instance.ReadSetting(MeetingAssistantSetting.SettingItem.SmartKeyFunction);
          if (string.IsNullOrEmpty(action))
          {
            action = "OpenApp";
          }
          if (action == "OpenApp")
          {
            ExecuteSmartKey.Invoke(MsgWnd.SmartKeyAction.OpenApp);
          }
          else if (action == "Record")
          {
            if (ViewModelManager.Instance.RecorderViewModelInstance.IsRecording)
            {
              return;
            }
            ExecuteSmartKey?.Invoke(MsgWnd.SmartKeyAction.StartRecord);
          }
          else if (action == "Transcribe" && !isAnonymousLogin)
          {
            ExecuteSmartKey?.Invoke(MsgWnd.SmartKeyAction.StartTranscibe);
          }
          else if (action == "Translate" && !isAnonymousLogin)
          {
            ExecuteSmartKey?.Invoke(MsgWnd.SmartKeyAction.StartTranslate);
          }
        }
        _viewModel.StartFinished = true;
        isFirst = false;
        Logger.Instance.Debug(ClassName, "Leave SmartKey invoke, StartFinished:{0}", _viewModel.StartFinished);
      }
    }

    private void ONCancelUpgrade(object sender, EventArgs e)
    {
      _viewModel.IsMaskVisible = Visibility.Collapsed;
    }

    private void OnFindNewVersion(object sender, UpdateInfoData e)
    {
      _viewModel.IsMaskVisible = Visibility.Visible;
      UpgradePromptWindow promptWindow = new UpgradePromptWindow { Owner = this };
      promptWindow.SetUpdateDetails(e);
      promptWindow.ShowDialog();
    }

    private void _viewModel_NickNameChanged(bool IsOnLine)
    {
    }

    private bool? OnShowMessageDialog(ChangeViewEventArgs args)
    {
      Logger.Instance.Info(ClassName, "ShowMessageDialog", "Begin and toview is {0}", args.ToView);
      bool? result = false;
      try
      {
        switch (args.ToView)
        {
          case ViewType.MessageDialog:
          {
            Placement placement = Placement.CenterOwner;
            if (args.Placement == EM_Placement.BottomRightScreen)
            {
              placement = Placement.BottomRightScreen;
            }
            else if (args.Placement == EM_Placement.Coord)
            {
              placement = Placement.Coord;
            }
            CustomMessageDialog dialog = new CustomMessageDialog(new MessageDialogInfo
            {
              Title = args.Title,
              MessageDialogType = args.MessageDialogType,
              OwnerView = args.FromView,
              MainMessage = args.MainMessage,
              Subtopic = args.SubMessage,
              ShowAnyMoreCheck = args.ShowCheckOption,
              Data = args.Data,
              YesBtn_Text = args.YesBtn_Text,
              NoBtn_Text = args.NoBtn_Text,
              Placement = placement,
              CoordRect = args.Coord,
              IsBlueBG = (bool)args.Data,
              NoWait = false
            });
            dialog.Owner = this;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _viewModel.IsMaskVisible = Visibility.Visible;
            result = dialog.ShowDialog();
            if (dialog.IsPressedClose)
            {
              result = null;
            }
            break;
          }
          case ViewType.BalanceNotEnoughDialog:
          {
            Placement placement = Placement.CenterOwner;
            if (args.Placement == EM_Placement.BottomRightScreen)
            {
              placement = Placement.BottomRightScreen;
            }
            else if (args.Placement == EM_Placement.Coord)
            {
              placement = Placement.Coord;
            }
            CustomMessageDialog dialog = new CustomMessageDialog(new MessageDialogInfo
            {
              Title = args.Title ?? StringResources.ApplicationName,
              MessageDialogType = args.MessageDialogType,
              OwnerView = args.FromView,
              MainMessage = args.MainMessage ?? StringResources.ServiceExpiredReminder,
              Subtopic = args.SubMessage,
              ShowAnyMoreCheck = args.ShowCheckOption,
              Data = args.Data,
              YesBtn_Text = args.YesBtn_Text ?? StringResources.TranscribePurchase,
              NoBtn_Text = args.NoBtn_Text ?? StringResources.Dialog_Cancel,
              Placement = placement,
              CoordRect = args.Coord,
              IsBlueBG = true,
              NoWait = false
            });
            dialog.Owner = this;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _viewModel.IsMaskVisible = Visibility.Visible;
            result = dialog.ShowDialog();
            if (dialog.IsPressedClose)
            {
              result = false;
            }
            if (result == true)
            {
              ReChargeBtn_Click(null, null);
            }
            break;
          }
          case ViewType.PurchaseDialog:
          {
            Logger.Instance.Debug(ClassName, "Before popup windwo");
            Placement placement = Placement.CenterOwner;
            if (args.Placement == EM_Placement.BottomRightScreen)
            {
              placement = Placement.BottomRightScreen;
            }
            else if (args.Placement == EM_Placement.Coord)
            {
              placement = Placement.Coord;
            }
            dialogPurchaseNoWait = new CustomMessageDialog(new MessageDialogInfo
            {
              Title = args.Title,
              MessageDialogType = args.MessageDialogType,
              OwnerView = args.FromView,
              MainMessage = args.MainMessage,
              Subtopic = args.SubMessage,
              ShowAnyMoreCheck = args.ShowCheckOption,
              Data = args.Data,
              YesBtn_Text = args.YesBtn_Text,
              NoBtn_Text = args.NoBtn_Text,
              Placement = placement,
              CoordRect = args.Coord,
              IsBlueBG = true,
              NoWait = true
            });
            dialogPurchaseNoWait.Owner = this;
            dialogPurchaseNoWait.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialogPurchaseNoWait.Closed -= DialogPurchase_Closed;
            dialogPurchaseNoWait.Closed += DialogPurchase_Closed;
            _viewModel.IsMaskVisible = Visibility.Visible;
            dialogPurchaseNoWait.Show();
            Logger.Instance.Debug(ClassName, "after popup windwo");
            break;
          }
          case ViewType.Recharge:
            _viewModel.IsMaskVisible = Visibility.Visible;
            ReChargeBtn_Click(null, null);
            break;
          case ViewType.StopTranslateDialog:
          {
            Placement placement = Placement.CenterOwner;
            if (args.Placement == EM_Placement.BottomRightScreen)
            {
              placement = Placement.BottomRightScreen;
            }
            else if (args.Placement == EM_Placement.Coord)
            {
              placement = Placement.Coord;
            }
            CustomMessageDialog dialog = new CustomMessageDialog(new MessageDialogInfo
            {
              Title = args.Title,
              MessageDialogType = args.MessageDialogType,
              OwnerView = args.FromView,
              MainMessage = args.MainMessage,
              Subtopic = args.SubMessage,
              ShowAnyMoreCheck = args.ShowCheckOption,
              Data = args.Data,
              YesBtn_Text = args.YesBtn_Text,
              NoBtn_Text = args.NoBtn_Text,
              Placement = placement,
              CoordRect = args.Coord,
              IsBlueBG = (bool)args.Data,
              NoWait = false
            });
            dialog.Owner = this;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _viewModel.IsMaskVisible = Visibility.Visible;
            result = dialog.ShowDialog();
            if (dialog.IsPressedClose)
            {
              result = false;
            }
            if (result == true)
            {
              CustomMessageDialog saveDialog = new CustomMessageDialog(new MessageDialogInfo
              {
                Title = args.Title,
                MessageDialogType = args.MessageDialogType,
                OwnerView = args.FromView,
                MainMessage = StringResources.RecordStopPrompt,
                Subtopic = args.SubMessage,
                ShowAnyMoreCheck = args.ShowCheckOption,
                Data = args.Data,
                YesBtn_Text = args.YesBtn_Text,
                NoBtn_Text = args.NoBtn_Text,
                Placement = placement,
                CoordRect = args.Coord,
                IsBlueBG = (bool)args.Data,
                NoWait = false
              });
              saveDialog.Owner = this;
              saveDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
              result = saveDialog.ShowDialog();
              bool saveFile = !saveDialog.IsPressedClose && result == true;
              ViewModelManager.Instance.TranslateViewModelInstance.IsSaveFile = saveFile;
              ViewModelManager.Instance.TranslatePalyBackViewModelInstance.HasAudioFile = saveFile;
              result = true;
            }
            break;
          }
          case ViewType.SaveAudioDialog:
          {
            Placement placement = Placement.CenterOwner;
            if (args.Placement == EM_Placement.BottomRightScreen)
            {
              placement = Placement.BottomRightScreen;
            }
            else if (args.Placement == EM_Placement.Coord)
            {
              placement = Placement.Coord;
            }
            _viewModel.IsMaskVisible = Visibility.Visible;
            CustomMessageDialog saveDialog = new CustomMessageDialog(new MessageDialogInfo
            {
              Title = args.Title,
              MessageDialogType = args.MessageDialogType,
              OwnerView = args.FromView,
              MainMessage = StringResources.RecordStopPrompt,
              Subtopic = args.SubMessage,
              ShowAnyMoreCheck = args.ShowCheckOption,
              Data = args.Data,
              YesBtn_Text = args.YesBtn_Text,
              NoBtn_Text = args.NoBtn_Text,
              Placement = placement,
              CoordRect = args.Coord,
              IsBlueBG = (bool)args.Data,
              NoWait = false
            });
            saveDialog.Owner = this;
            saveDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            result = saveDialog.ShowDialog();
            bool saveFile = !saveDialog.IsPressedClose && result == true;
            ViewModelManager.Instance.TranslateViewModelInstance.IsSaveFile = saveFile;
            ViewModelManager.Instance.TranslatePalyBackViewModelInstance.HasAudioFile = saveFile;
            result = true;
            break;
          }
          case ViewType.AccountOccupiedDialog:
          {
            Placement placement = Placement.CenterOwner;
            if (args.Placement == EM_Placement.BottomRightScreen)
            {
              placement = Placement.BottomRightScreen;
            }
            else if (args.Placement == EM_Placement.Coord)
            {
              placement = Placement.Coord;
            }
            AccountOccupiedWindow occupiedWindow = new AccountOccupiedWindow(new MessageDialogInfo
            {
              Title = args.Title,
              MessageDialogType = args.MessageDialogType,
              OwnerView = args.FromView,
              MainMessage = args.MainMessage,
              Subtopic = args.SubMessage,
              ShowAnyMoreCheck = args.ShowCheckOption,
              Data = args.Data,
              YesBtn_Text = args.YesBtn_Text,
              NoBtn_Text = args.NoBtn_Text,
              Placement = placement,
              CoordRect = args.Coord,
              IsBlueBG = (bool)args.Data,
              NoWait = false
            });
            occupiedWindow.Owner = this;
            occupiedWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _viewModel.IsMaskVisible = Visibility.Visible;
            result = occupiedWindow.ShowDialog();
            if (occupiedWindow.IsPressedClose)
            {
              result = false;
            }
            if (result == true)
            {
              CustomMessageDialog saveDialog = new CustomMessageDialog(new MessageDialogInfo
              {
                Title = args.Title,
                MessageDialogType = args.MessageDialogType,
                OwnerView = args.FromView,
                MainMessage = StringResources.RecordStopPrompt,
                Subtopic = args.SubMessage,
                ShowAnyMoreCheck = args.ShowCheckOption,
                Data = args.Data,
                YesBtn_Text = StringResources.Dialog_Yes,
                NoBtn_Text = args.NoBtn_Text,
                Placement = placement,
                CoordRect = args.Coord,
                IsBlueBG = (bool)args.Data,
                NoWait = false
              });
              saveDialog.Owner = this;
              saveDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
              result = saveDialog.ShowDialog();
              bool saveFile = !saveDialog.IsPressedClose && result == true;
              ViewModelManager.Instance.TranslateViewModelInstance.IsSaveFile = saveFile;
              ViewModelManager.Instance.TranslatePalyBackViewModelInstance.HasAudioFile = saveFile;
              result = true;
            }
            break;
          }
          case ViewType.FileRenameDialog:
          {
            FileWindow fileWindow = new FileWindow(new FileWindowInfo { Title = args.Title, Message = args.MainMessage, From = args.Data });
            _viewModel.IsMaskVisible = Visibility.Visible;
            fileWindow.Owner = this;
            fileWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            result = fileWindow.ShowDialog();
            if (result == true)
            {
              if (args.FromView == ViewType.RecorderView)
              {
                ViewModelManager.Instance.RecorderViewModelInstance.RecordName = fileWindow.NewFileName.Text.Trim();
              }
              else if (args.FromView == ViewType.TranslateView)
              {
                ViewModelManager.Instance.TranslateViewModelInstance.MeetingName = fileWindow.NewFileName.Text.Trim();
              }
              else if (args.FromView == ViewType.TranslatePlayBackView)
              {
                ViewModelManager.Instance.TranslatePalyBackViewModelInstance.Title = fileWindow.NewFileName.Text.Trim();
              }
            }
            break;
          }
          case ViewType.CreateFolderDialog:
          {
            CreateFolderWindow folderWindow = new CreateFolderWindow(new FileWindowInfo { Title = args.Title, Message = args.MainMessage });
            _viewModel.IsMaskVisible = Visibility.Visible;
            folderWindow.Owner = this;
            folderWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            result = folderWindow.ShowDialog();
            if (result == true)
            {
              ViewModelManager.Instance.RecordsViewModelInstance.RefreshHistoryList();
            }
            break;
          }
          case ViewType.DeleteFolderDialog:
          {
            DeleteFolderAndFiles deleteWindow = new DeleteFolderAndFiles(new FileWindowInfo { Title = args.Title, Message = args.MainMessage });
            _viewModel.IsMaskVisible = Visibility.Visible;
            deleteWindow.Owner = this;
            deleteWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            result = deleteWindow.ShowDialog();
            break;
          }
          case ViewType.CouponDialog:
          {
            CouponWindow couponWindow = new CouponWindow(new FileWindowInfo { Title = args.Title, Message = args.MainMessage });
            _viewModel.IsMaskVisible = Visibility.Visible;
            couponWindow.Owner = this;
            couponWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            result = couponWindow.ShowDialog();
            break;
          }
          case ViewType.NoticeDialog:
          {
            NoticeWindow noticeWindow = new NoticeWindow(args.MainMessage);
            _viewModel.IsMaskVisible = Visibility.Visible;
            noticeWindow.Owner = this;
            noticeWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            result = noticeWindow.ShowDialog();
            break;
          }
          case ViewType.ExportFileDialog:
          {
            _viewModel.IsMaskVisible = Visibility.Visible;
            CommonOpenFileDialog folderDialog = new CommonOpenFileDialog { IsFolderPicker = true };
            if (folderDialog.ShowDialog(this) == CommonFileDialogResult.Ok)
            {
              HistoryManager.Instance.ExportFile(folderDialog.FileName, (HistoryProperty)args.Data);
            }
            break;
          }
          case ViewType.MoveToDialog:
          {
            MoveToWindow moveToWindow = new MoveToWindow(new MoveToWindowInfo { Title = args.Title, Meeting = args.Data });
            _viewModel.IsMaskVisible = Visibility.Visible;
            moveToWindow.Owner = this;
            moveToWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (moveToWindow.ShowDialog() == true)
            {
              ViewModelManager.Instance.RecordsViewModelInstance.RefreshHistoryList();
            }
            break;
          }
          case ViewType.EditTipsDialog:
          {
            EditTipsWindow tipsWindow = new EditTipsWindow();
            _viewModel.IsMaskVisible = Visibility.Visible;
            tipsWindow.Owner = this;
            tipsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            result = tipsWindow.ShowDialog();
            break;
          }
          case ViewType.ExportMultiFilesDialog:
          {
            ExportMultiFilesWindow exportWindow = new ExportMultiFilesWindow(new ExportMultiFilesWindowInfo { Message = args.MainMessage });
            _viewModel.IsMaskVisible = Visibility.Visible;
            exportWindow.Owner = this;
            exportWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (exportWindow.ShowDialog() == true)
            {
              CommonOpenFileDialog folderDialog = new CommonOpenFileDialog { IsFolderPicker = true };
              if (folderDialog.ShowDialog(this) == CommonFileDialogResult.Ok)
              {
                ViewModelManager.Instance.RecordsViewModelInstance.IteratorExportFiles(folderDialog.FileName);
              }
            }
            break;
          }
          case ViewType.CustomDialog:
            try
            {
              _viewModel.IsMaskVisible = Visibility.Visible;
              CustomDialog customDialog = new CustomDialog(new CustomDialogInfo { Title = args.Title, Message = args.MainMessage });
              customDialog.Owner = this;
              customDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
              result = customDialog.ShowDialog();
            }
            catch (Exception ex)
            {
              Logger.Instance.Error(ClassName, "ShowCustomDialog", "Failed for {0}", ex.Message);
              result = false;
            }
            Logger.Instance.Info(ClassName, "ShowCustomDialog", "End");
            break;
          case ViewType.DeviceUpgradeDialog:
            try
            {
              _viewModel.IsMaskVisible = Visibility.Visible;
              result = new DeviceUpgradePrompt { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
            }
            catch (Exception ex)
            {
              Logger.Instance.Error(ClassName, "DeviceUpgradePrompt", "Failed for {0}", ex.Message);
              result = false;
            }
            Logger.Instance.Info(ClassName, "DeviceUpgradePrompt", "End");
            break;
          case ViewType.OpenOOBEConfirmNotify:
            try
            {
              NotificationAgent.Instance.ShowOpenOOBEConfirmNotify(args);
              result = true;
            }
            catch (Exception ex)
            {
              Logger.Instance.Error(ClassName, "OpenOOBEConfirm", "Failed for {0}", ex.Message);
              result = false;
            }
            break;
          case ViewType.OpenMeetingNotify:
            try
            {
              NotificationAgent.Instance.ShowOpenMeetingNotify(args);
              result = true;
            }
            catch (Exception ex)
            {
              Logger.Instance.Error(ClassName, "OpenMeetingNotify", "Failed for {0}", ex.Message);
              result = false;
            }
            break;
          case ViewType.CommonNotify:
          case ViewType.CustomToast:
            try
            {
              NotificationAgent.Instance.ShowCommonNotify(args);
              result = true;
            }
            catch (Exception ex)
            {
              Logger.Instance.Error(ClassName, "CommonNotification", "Failed for {0}", ex.Message);
              result = false;
            }
            break;
          case ViewType.UsersPromptToast:
            try
            {
              return NotificationAgent.Instance.ShowUsersPromptToast(args);
            }
            catch (Exception ex)
            {
              Logger.Instance.Error(ClassName, "SystemNotification", "Failed for {0}", ex.Message);
              result = false;
            }
            break;
          case ViewType.AccountLogoffDialog:
          {
            if (!EvritraIDManager.Instance.IsLoggedIn())
            {
              return true;
            }
            AccountLogoffWindow logoffWindow = new AccountLogoffWindow();
            _viewModel.IsMaskVisible = Visibility.Visible;
            logoffWindow.Owner = this;
            logoffWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            logoffWindow.ShowDialog();
            return true;
          }
          case ViewType.DeviceRenameDialog:
            switch ((DeviceRenameStatus)args.Data)
            {
              case DeviceRenameStatus.Visible:
                if (DevicesView._deviceRenameWindow == null)
                {
                  DevicesView._deviceRenameWindow = new DeviceRenameWindow();
                }
                DevicesView._deviceRenameWindow.NameCollisionBorder.Visibility = Visibility.Collapsed;
                _viewModel.IsMaskVisible = Visibility.Visible;
                DevicesView._deviceRenameWindow.Owner = this;
                DevicesView._deviceRenameWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                DevicesView._deviceRenameWindow.ShowDialog();
                break;
              case DeviceRenameStatus.Collapse:
                _viewModel.IsMaskVisible = Visibility.Collapsed;
                if (DevicesView._deviceRenameWindow != null)
                {
                  DevicesView._deviceRenameWindow.Close();
                  DevicesView._deviceRenameWindow = null;
                }
                break;
              case DeviceRenameStatus.NameCollision:
                if (DevicesView._deviceRenameWindow != null)
                {
                  DevicesView._deviceRenameWindow.Visibility = Visibility.Visible;
                  DevicesView._deviceRenameWindow.NameCollisionBorder.Visibility = Visibility.Visible;
                }
                new DispatcherTimer(TimeSpan.FromMilliseconds(2000d), DispatcherPriority.Normal, (s, e) =>
                {
                  (s as DispatcherTimer).Stop();
                  if (DevicesView._deviceRenameWindow != null)
                  {
                    DevicesView._deviceRenameWindow.NameCollisionBorder.Visibility = Visibility.Collapsed;
                  }
                }, Application.Current.Dispatcher).Start();
                break;
            }
            return true;
          case ViewType.AboutDialog:
            if ((bool)args.Data)
            {
              AboutWindow aboutWindow = new AboutWindow();
              _viewModel.IsMaskVisible = Visibility.Visible;
              aboutWindow.Owner = this;
              aboutWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
              aboutWindow.ShowDialog();
            }
            else
            {
              _viewModel.IsMaskVisible = Visibility.Collapsed;
            }
            return true;
          case ViewType.CloseMask:
            _viewModel.IsMaskVisible = Visibility.Collapsed;
            return true;
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(ClassName, "ShowMessageDialog", "Failed for {0}", ex.Message);
        _viewModel.IsMaskVisible = Visibility.Collapsed;
        result = false;
      }
      Logger.Instance.Info(ClassName, "ShowMessageDialog", "End");
      _viewModel.IsMaskVisible = Visibility.Collapsed;
      return result;
    }

    private void DialogPurchase_Closed(object sender, EventArgs e)
    {
      if (!dialogPurchaseNoWait.IsCancel)
      {
        ReChargeBtn_Click(null, null);
      }
    }

    private void EnterView(MainViewType obj)
    {
      ViewModelManager.Instance.MeetingAssistantViewModelInstance.CurrentViewType = obj;
      if (obj == MainViewType.RecordsView)
      {
        PlayBackTRecordMenu();
      }
      _bakeViewType = obj;
    }

    private void SwitchFunctionView()
    {
      if ((_bakeViewType == MainViewType.RecorderView && ViewModelManager.Instance.RecorderViewModelInstance.IsRecording)
        || (_bakeViewType == MainViewType.TranslateView && !ViewModelManager.Instance.TranslateViewModelInstance.IsTranslateEnd))
      {
        _viewModel.CurrentViewType = _bakeViewType;
        return;
      }
      _viewModel.CurrentViewType = MainViewType.MainEnterView;
    }

    private void updateMeetingUncheckedImg()
    {
      if (ViewModelManager.Instance.RecorderViewModelInstance.IsRecording || !ViewModelManager.Instance.TranslateViewModelInstance.IsTranslateEnd)
      {
        _viewModel.UnSelectedMeetingImg = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_MenuDevice_UnSelected.png", UriKind.RelativeOrAbsolute));
        return;
      }
      _viewModel.UnSelectedMeetingImg = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_MenuMeeting_UnSelected.png", UriKind.RelativeOrAbsolute));
      ViewModelManager.Instance.RecorderViewModelInstance.ResetAudioView();
    }

    private void rbMenuMeeting_Checked(object sender, RoutedEventArgs e)
    {
      ViewModelManager.Instance.TranslatePalyBackViewModelInstance.ResetAudio();
      rbMenuMeeting.IsChecked = true;
      SwitchFunctionView();
      ViewModelManager.Instance.TranslatePalyBackViewModelInstance.StoreFile(false);
      LudpWapper.Instance.MeetingEnter();
    }

    private void PlayBackTRecordMenu()
    {
      _autoToRecordMenu = true;
      rbMenuRecords.IsChecked = true;
    }

    private void rbMenuRecords_Checked(object sender, RoutedEventArgs e)
    {
      ViewModelManager.Instance.TranslatePalyBackViewModelInstance.ResetAudio();
      rbMenuRecords.IsChecked = true;
      updateMeetingUncheckedImg();
      _viewModel.CurrentViewType = MainViewType.RecordsView;
      RecordsView.LoadRecords(_autoToRecordMenu);
      _autoToRecordMenu = false;
    }

    private void rbMenuDevice_Checked(object sender, RoutedEventArgs e)
    {
      ViewModelManager.Instance.TranslatePalyBackViewModelInstance.ResetAudio();
      rbMenuDevice.IsChecked = true;
      updateMeetingUncheckedImg();
      _viewModel.CurrentViewType = MainViewType.DeviceView;
      EEnterSubView?.Invoke(MainViewType.DeviceView);
      ViewModelManager.Instance.TranslatePalyBackViewModelInstance.StoreFile(false);
    }

    private void rbMenuSetting_Checked(object sender, RoutedEventArgs e)
    {
      ViewModelManager.Instance.TranslatePalyBackViewModelInstance.ResetAudio();
      rbMenuSetting.IsChecked = true;
      updateMeetingUncheckedImg();
      _viewModel.CurrentViewType = MainViewType.SettingView;
      EEnterSubView?.Invoke(MainViewType.SettingView);
      ViewModelManager.Instance.TranslatePalyBackViewModelInstance.StoreFile(false);
    }

    private void IconMin_Click(object sender, RoutedEventArgs e)
    {
      WindowState = WindowState.Minimized;
    }

    private void IconMax_Click(object sender, RoutedEventArgs e)
    {
      if (WindowState == WindowState.Normal)
      {
        WindowState = WindowState.Maximized;
        return;
      }
      WindowState = WindowState.Normal;
    }

    private void IconClose_Click(object sender, RoutedEventArgs e)
    {
      CloseWindow();
    }

    private async void CloseWindow()
    {
      if (!ViewModelManager.Instance.TranslateViewModelInstance.IsTranslateEnd)
      {
        if (!await ViewModelManager.Instance.TranslateViewModelInstance.WillCloseWindow())
        {
          return;
        }
      }
      else if (ViewModelManager.Instance.RecorderViewModelInstance.IsRecording)
      {
        ViewModelManager.Instance.RecorderViewModelInstance.StopRecordingCommand.Execute(null);
        if (ViewModelManager.Instance.RecorderViewModelInstance.IsRecording)
        {
          return;
        }
      }
      ViewModelManager.Instance.TranslatePalyBackViewModelInstance.StoreFile(false);
      ViewModelManager.Instance.TranslatePalyBackViewModelInstance.ResetAudio();
      ViewModelManager.Instance.TranslateViewModelInstance.SubtitleWindowOpen = false;
      rbMenuMeeting_Checked(null, null);
      Hide();
    }

    private void ImgHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (!_viewModel.IsEvritraIDLogin)
      {
        if (ViewModelManager.Instance.RecorderViewModelInstance.IsRecording || !ViewModelManager.Instance.TranslateViewModelInstance.IsTranslateEnd)
        {
          ViewModelManager.Instance.MainEnterViewModelInstance.SmartKeyLongPress();
          if (ViewModelManager.Instance.RecorderViewModelInstance.IsRecording || !ViewModelManager.Instance.TranslateViewModelInstance.IsTranslateEnd)
          {
            return;
          }
        }
        EvritraIDManager.Instance.Login();
        return;
      }
      PopAccountInfo.IsOpen = !PopAccountInfo.IsOpen;
      _viewModel.Balance = BalanceManager.Instance.CurrentAccount == null ? "--:--" : BalanceManager.Instance.CurrentAccount.AllBalanceStr;
      e.Handled = true;
      Task.Run(async () =>
      {
        await BalanceManager.Instance.GetAvailableTimeAsync(true);
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
          _viewModel.Balance = BalanceManager.Instance.CurrentAccount == null ? "--:--" : BalanceManager.Instance.CurrentAccount.AllBalanceStr;
        }));
      });
      Task.Run(() => LudpWapper.Instance.AccountPopup());
    }

    private void Window_Deactivated(object sender, EventArgs e)
    {
      PopAccountInfo.IsOpen = false;
    }

    private void BtnToUserInfo_Click(object sender, RoutedEventArgs e)
    {
      PopAccountInfo.IsOpen = false;
      ViewModelManager.Instance.TranslatePalyBackViewModelInstance.ResetAudio();
      rbMenuMeeting.IsChecked = false;
      rbMenuRecords.IsChecked = false;
      rbMenuDevice.IsChecked = false;
      rbMenuSetting.IsChecked = false;
      updateMeetingUncheckedImg();
      _viewModel.CurrentViewType = MainViewType.PersonalView;
      ViewModelManager.Instance.TranslatePalyBackViewModelInstance.StoreFile(false);
      Task.Run(() => LudpWapper.Instance.AccountUserInfo());
    }

    private async void ReChargeBtn_Click(object sender, RoutedEventArgs e)
    {
      PopAccountInfo.IsOpen = false;
      string url = await HttpRequestAgent.GetWebpagePaymentAddress();
      if (!string.IsNullOrEmpty(url))
      {
        OpenRechargeUrl(url);
      }
    }

    private async void OpenRechargeUrl(string url)
    {
      try
      {
        if (!string.IsNullOrEmpty(url))
        {
          ShowWebView();
          if (!_isWebViewEnvironmentSet)
          {
            CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, _UserDataFolder, new CoreWebView2EnvironmentOptions(null, CultureInfoManager.CurrentUICulture.Name));
            await WebView.EnsureCoreWebView2Async(environment);
            _isWebViewEnvironmentSet = true;
          }
          WebView.Source = new Uri(url);
          return;
        }
        CloseWebView();
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(ClassName, "OpenRechargeUrl", "Failed for " + ex.Message);
      }
    }

    private void ShowWebView()
    {
      Application.Current.Dispatcher.Invoke(new Action(() =>
      {
        WebViewGrid.Visibility = Visibility.Visible;
        WebView.Visibility = Visibility.Visible;
        _viewModel.IsMaskVisible = Visibility.Visible;
      }));
    }

    private void CloseWebView()
    {
      Application.Current.Dispatcher.Invoke(new Action(() =>
      {
        WebViewGrid.Visibility = Visibility.Collapsed;
        WebView.Visibility = Visibility.Collapsed;
        _viewModel.IsMaskVisible = Visibility.Collapsed;
        WebView.NavigateToString("");
      }));
    }

    private void WebView_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
    {
      if (sender == null)
      {
        return;
      }
      if (((WebView2)sender).Source.AbsoluteUri.StartsWith("https://recharge.example"))
      {
        CloseWebView();
        Task.Run(async () =>
        {
          try
          {
            await BalanceManager.Instance.GetAvailableTimeAsync(true);
            if (BalanceManager.Instance.CurrentAccount.AllBalanceValue > 300)
            {
              ViewModelManager.Instance.TranslateViewModelInstance.ResetLowBalance();
            }
          }
          catch
          {
          }
        });
      }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      CloseWindow();
      e.Cancel = true;
    }

    private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DragMove();
      e.Handled = false;
    }

    private void Window_StateChanged(object sender, EventArgs e)
    {
      if (WindowState == WindowState.Minimized)
      {
        if (_viewModel.CurrentViewType == MainViewType.TranslateView
          && string.Equals(MeetingAssistantSetting.Instance.ReadSetting(MeetingAssistantSetting.SettingItem.AutoOpenSubtitle), "true", StringComparison.OrdinalIgnoreCase)
          && !ViewModelManager.Instance.TranslateViewModelInstance.SubtitleWindowOpen)
        {
          ViewModelManager.Instance.TranslateViewModelInstance.SubtitleWindowOpen = true;
          ViewModelManager.Instance.ActivateSubtitle();
        }
      }
      else if (WindowState == WindowState.Maximized)
      {
        this.BorderThickness = SystemParameters.WindowResizeBorderThickness;
        IconMax.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/imgRestore.png"));
      }
      else if (WindowState == WindowState.Normal)
      {
        this.BorderThickness = new Thickness(0d);
        IconMax.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/imgMax.png"));
      }
    }

    private void SetMaxHeight()
    {
      System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point((int)Left, (int)Top));
      DpiScale dpi = VisualTreeHelper.GetDpi(this);
      this.MaxHeight = workingArea.Height / dpi.DpiScaleY + 10d;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      SetWindowCenterScreen();
      Logger.Instance.Debug(ClassName, "Window_Loaded", string.Format("Left:{0}, Top:{1}", Left, Top));
      EvritraIDManager.Instance.OwnerWindowLoaded(this, _UserDataFolder);
      HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WindowProc);
      _isWebViewEnvironmentSet = false;
      HistoryManager.Instance.EHistoryLoadedHander -= HistoryLoaded;
      HistoryManager.Instance.EHistoryLoadedHander += HistoryLoaded;
      VoiceRecognizeController.Instance.ECUITokenChanged -= Instance_ECUITokenChanged;
      VoiceRecognizeController.Instance.ECUITokenChanged += Instance_ECUITokenChanged;
      BalanceManager.Instance.GetAvailableTimeAsync(true);
      MsgWnd.Instance.Show();
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      if (msg == NativeHelper.WM_COPYDATA)
      {
        string message = NativeHelper.PraseMessage(lParam);
        Logger.Instance.Info(ClassName, "WindowProc", "Receive WM_COPYDATA={0}", message);
        if (!string.IsNullOrEmpty(message) && message.Equals("shutdown"))
        {
          Application.Current.Shutdown();
        }
      }
      return IntPtr.Zero;
    }

    private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_isInPopAccountInfoArea)
      {
        return;
      }
      if (PopAccountInfo.IsOpen)
      {
        PopAccountInfo.IsOpen = false;
      }
    }

    private void PopAccountInfo_MouseEnter(object sender, MouseEventArgs e)
    {
      _isInPopAccountInfoArea = true;
    }

    private void PopAccountInfo_MouseLeave(object sender, MouseEventArgs e)
    {
      _isInPopAccountInfoArea = false;
    }

    private void Window_Moved(object sender, EventArgs e)
    {
      Logger.Instance.Debug(ClassName, "Window_Moved", string.Format("Left:{0}, Top:{1}", Left, Top));
      SetMaxHeight();
    }

    public void SetWindowCenterScreen()
    {
      Top = (SystemParameters.WorkArea.Height - this.Height) / 2d;
      Left = (SystemParameters.WorkArea.Width - this.Width) / 2d;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          ((global::System.Windows.Window)target).Closing += new global::System.ComponentModel.CancelEventHandler(this.Window_Closing);
          ((global::System.Windows.Window)target).LocationChanged += new global::System.EventHandler(this.Window_Moved);
          ((global::System.Windows.Window)target).StateChanged += new global::System.EventHandler(this.Window_StateChanged);
          ((global::System.Windows.Window)target).Loaded += new global::System.Windows.RoutedEventHandler(this.Window_Loaded);
          ((global::System.Windows.Window)target).Deactivated += new global::System.EventHandler(this.Window_Deactivated);
          break;
        case 2:
          this.Chrome = (global::System.Windows.Shell.WindowChrome)target;
                    break;
                case 3:
                    ((global::System.Windows.Controls.Grid)target).PreviewMouseDown += new global::System.Windows.Input.MouseButtonEventHandler(this.Grid_PreviewMouseDown);
                    break;
                case 4:
                    ((global::System.Windows.Controls.Border)target).PreviewMouseLeftButtonDown += new global::System.Windows.Input.MouseButtonEventHandler(this.Grid_PreviewMouseLeftButtonDown);
                    break;
                case 5:
                    this.LeftMenu = (global::System.Windows.Controls.Grid)target;
                    break;
                case 6:
                    this.PopAccountInfo = (global::System.Windows.Controls.Primitives.Popup)target;
                    PopAccountInfo.MouseEnter += new MouseEventHandler(PopAccountInfo_MouseEnter);
                    PopAccountInfo.MouseLeave += new MouseEventHandler(PopAccountInfo_MouseLeave);
                    break;
                case 7:
                    ((global::System.Windows.Controls.Button)target).Click += new global::System.Windows.RoutedEventHandler(this.BtnToUserInfo_Click);
                    break;
                case 8:
                    this.BtnToUserInfo = (global::Evritra.Voice.MeetingAssistant.Controls.ImgButton)target;
                    break;
                case 9:
                    ((global::System.Windows.Controls.Button)target).Click += new global::System.Windows.RoutedEventHandler(this.ReChargeBtn_Click);
                    break;
                case 10:
                    ((global::System.Windows.Controls.StackPanel)target).MouseLeftButtonDown += new global::System.Windows.Input.MouseButtonEventHandler(this.ImgHeader_MouseLeftButtonDown);
                    break;
                case 11:
                    this.ImgHeaderCircle = (global::System.Windows.Shapes.Ellipse)target;
                    break;
                case 12:
                    this.ImgHeader = (global::System.Windows.Shapes.Ellipse)target;
                    break;
                case 13:
                    this.rbMenuMeeting = (global::Evritra.Voice.MeetingAssistant.Controls.ImgRadioButton)target;
                    this.rbMenuMeeting.Checked += this.rbMenuMeeting_Checked;
                    break;
                case 14:
                    this.rbMenuRecords = (global::Evritra.Voice.MeetingAssistant.Controls.ImgRadioButton)target;
                    this.rbMenuRecords.Checked += this.rbMenuRecords_Checked;
                    break;
                case 15:
                    this.rbMenuDevice = (global::Evritra.Voice.MeetingAssistant.Controls.ImgRadioButton)target;
                    this.rbMenuDevice.Checked += this.rbMenuDevice_Checked;
                    break;
                case 16:
                    this.rbMenuSetting = (global::Evritra.Voice.MeetingAssistant.Controls.ImgRadioButton)target;
                    this.rbMenuSetting.Checked += this.rbMenuSetting_Checked;
                    break;
                case 17:
                    this.MainContentViewGrid = (global::System.Windows.Controls.Grid)target;
                    break;
                case 18:
                    this.MainEnterView = (global::Evritra.Voice.MeetingAssistant.Views.MeetingViews.MainEnterView)target;
                    break;
                case 19:
                    this.RecorderView = (global::Evritra.Voice.MeetingAssistant.Views.MeetingViews.RecorderView)target;
                    break;
                case 20:
                    this.TranslateView = (global::Evritra.Voice.MeetingAssistant.Views.MeetingViews.TranslateView)target;
                    break;
                case 21:
                    this.RecordsView = (global::Evritra.Voice.MeetingAssistant.Views.MeetingRecords.MeetingRecordsView)target;
                    break;
                case 22:
                    this.DeviceView = (global::Evritra.Voice.MeetingAssistant.Views.DeviceView.DevicesView)target;
                    break;
                case 23:
                    this.PersonalView = (global::Evritra.Voice.MeetingAssistant.Views.PersonalView.PersonalView)target;
                    break;
                case 24:
                    this.TranslatePlayBackView = (global::Evritra.Voice.MeetingAssistant.Views.MeetingViews.TranslatePlayBackView)target;
                    break;
                case 25:
                    this.SettingView = (global::Evritra.Voice.MeetingAssistant.Views.SettingViews.SettingView)target;
                    break;
                case 26:
                    this.IconMin = (global::Evritra.Voice.MeetingAssistant.Controls.ImgButton)target;
                    this.IconMin.Click += this.IconMin_Click;
                    break;
                case 27:
                    this.IconMax = (global::Evritra.Voice.MeetingAssistant.Controls.ImgButton)target;
                    this.IconMax.Click += this.IconMax_Click;
                    break;
                case 28:
                    this.IconClose = (global::Evritra.Voice.MeetingAssistant.Controls.ImgButton)target;
                    this.IconClose.Click += this.IconClose_Click;
                    break;
                case 29:
                    this.bdMask = (global::System.Windows.Controls.Border)target;
                    break;
                case 30:
                    this.WebViewGrid = (global::System.Windows.Controls.Border)target;
                    break;
                case 31:
                    this.WebView = (global::Microsoft.Web.WebView2.Wpf.WebView2)target;
                    this.WebView.SourceChanged += new global::System.EventHandler<global::Microsoft.Web.WebView2.Core.CoreWebView2SourceChangedEventArgs>(this.WebView_SourceChanged);
                    break;
                default:
          this._contentLoaded = true;
          break;
      }
    }

    /// <summary>
    /// InitializeComponent
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      if (_contentLoaded)
      {
        return;
      }

      _contentLoaded = true;
      System.Uri resourceLocater = new System.Uri("/MeetingAssistant;component/meetingassistantwindow.xaml", System.UriKind.Relative);
      System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal System.Delegate _CreateDelegate(System.Type delegateType, string handler)
    {
      return System.Delegate.CreateDelegate(delegateType, this, handler);
    }
  }
}
