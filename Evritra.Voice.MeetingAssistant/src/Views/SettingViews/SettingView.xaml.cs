/*
 * Runs the settings page: it loads stored preferences and registry flags into the check boxes,
 * writes changes back when the user toggles them, and shows the logoff controls and the app update
 * area. Data comes in through SyncSettingFile, which runs on construction, when the token change
 * event fires and when the window enters the settings subview; the _isSyncing flag keeps these
 * runs from overlapping, and the cloud-save flag is fetched from the device service only after the
 * local settings are applied. Toggle handlers save each choice to the settings file or the
 * registry and report it through LudpWapper on the thread pool. ShowAppUpdateUI records the update
 * state in _appUpdateStatus, and CheckUpdate_Click reads it to choose between checking for an
 * update and starting one.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Common.CMSCloudAPI;
using Evritra.Voice.Common.LUDP;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.MeetingAssistant.Controls;
using Evritra.Voice.MeetingAssistant.Upgrade;
using Evritra.Voice.MeetingAssistant.Utility;
using Evritra.Voice.MeetingAssistant.Views.DeviceView.Data;
using Evritra.Voice.VoiceEngine;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel.Setting;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Evritra.Voice.MeetingAssistant.Views.SettingViews
{
    /// <summary>
    /// Interaction logic for SettingView.xaml
    /// </summary>
    public partial class SettingView : UserControl
    {
        /// <summary>
        /// Source name passed to every Logger call in this class.
        /// </summary>
        private const string ClassName = "SettingView";

        /// <summary>
        /// Shared settings store. Each saved path, minimize and cloud-save value is read from it
        /// and written back to it as the strings "true" and "false".
        /// </summary>
        private readonly MeetingAssistantSetting SettingFile = MeetingAssistantSetting.Instance;
        /// <summary>
        /// Taken from ViewModelManager in the constructor and used as the DataContext for the XAML
        /// bindings.
        /// </summary>
        private readonly SettingViewModel _viewModel;
        private readonly BrushConverter _brushConverter = new BrushConverter();
        /// <summary>
        /// Hides the "already latest" toast after its animation. SetupTimer gives it a 4 second
        /// interval and attaches the Tick handler, so it does nothing until Loaded has run.
        /// </summary>
        private readonly DispatcherTimer AlreadyLatestToastTimer = new DispatcherTimer();
        private static readonly string CheckUpdateURL =
            HttpRequestAgent.CMSBaseURL + "checkupdate";
        /// <summary>
        /// States of the update area that ShowAppUpdateUI can draw. Any value other than
        /// AlreadyLatest, CheckingUpdate, AlreadyLatestToast and NewVersionFound falls through to
        /// its final branch.
        /// </summary>
        private enum AppUpdateStatus
        {
            CheckingUpdate = 0,
            NewVersionFound = 1,
            AlreadyLatest = 2,
            UpdateNow = 3,
            AlreadyLatestToast = 4,
        };

        /// <summary>
        /// Last state drawn by ShowAppUpdateUI. CheckUpdate_Click acts only when it is
        /// AlreadyLatest or NewVersionFound; a click in any other state does nothing.
        /// </summary>
        AppUpdateStatus _appUpdateStatus = AppUpdateStatus.AlreadyLatest;

        /// <summary>
        /// True while _SyncSettingFileAsync is running, so a call that overlaps a sync returns at
        /// once instead of applying the settings twice.
        /// </summary>
        private bool _isSyncing;

        public SettingView()
        {
            InitializeComponent();
            // The view model must be taken before InitUI and SyncSettingFile, because the bindings
            // depend on the DataContext set here.
            _viewModel = ViewModelManager.Instance.SettingViewModelInstance;
            this.DataContext = _viewModel;
            InitUI();
            // Not awaited, so the constructor continues once the sync reaches its first pending
            // await. SyncSettingFile logs any exception itself, so nothing escapes to the
            // constructor.
            SyncSettingFile();
            // Handlers subscribed here are removed in Unloaded and added again in Loaded.
            EvritraIDManager.Instance.SubscribeCallbackEvent(OnEvritraIDSwitched);
            // Removing the handler before adding it keeps a single subscription, as long as every
            // add goes through this pattern.
            VoiceRecognizeController.Instance.ECUITokenChanged -= Instance_ECUITokenChanged;
            VoiceRecognizeController.Instance.ECUITokenChanged += Instance_ECUITokenChanged;
            // Update UI for login status on first entrance.
            UpdateUIOnEvritraIDStatus();
        }

        /// <summary>
        /// Loaded can run more than once, for example when the view is taken out of the visual tree
        /// and put back. Each subscription here therefore uses the remove-then-add pattern, so
        /// handlers are not doubled after Unloaded has detached them.
        /// </summary>
        private void SettingView_Loaded(object sender, RoutedEventArgs e)
        {
            MeetingAssistantWindow.EEnterSubView -= MeetingAssistantWindow_EEnterSubView;
            MeetingAssistantWindow.EEnterSubView += MeetingAssistantWindow_EEnterSubView;
            EvritraIDManager.Instance.UnSubscribeCallbackEvent(OnEvritraIDSwitched);
            EvritraIDManager.Instance.SubscribeCallbackEvent(OnEvritraIDSwitched);
            VoiceRecognizeController.Instance.ECUITokenChanged -= Instance_ECUITokenChanged;
            VoiceRecognizeController.Instance.ECUITokenChanged += Instance_ECUITokenChanged;
            // Refreshes the logoff controls, because the login state may have changed while the
            // view was unloaded and its callbacks were detached.
            UpdateUIOnEvritraIDStatus();
            SetupTimer();
        }

        /// <summary>
        /// Detaches every handler that Loaded attached, so static and singleton events do not keep
        /// calling into this view while it is off screen. The toast timer itself is not stopped
        /// here.
        /// </summary>
        private void SettingView_Unloaded(object sender, RoutedEventArgs e)
        {
            EvritraIDManager.Instance.UnSubscribeCallbackEvent(OnEvritraIDSwitched);
            VoiceRecognizeController.Instance.ECUITokenChanged -= Instance_ECUITokenChanged;
            MeetingAssistantWindow.EEnterSubView -= MeetingAssistantWindow_EEnterSubView;
            AlreadyLatestToastTimer.Tick -= AlreadyLatestToastTimer_Tick;
        }

        /// <summary>
        /// A token change can change the cloud-save answer, which CheckSettingOfSaveToCloudAsync
        /// fetches only when HttpRequestAgent.CuiToken is not empty, so the whole sync runs again.
        /// The task is not awaited.
        /// </summary>
        private void Instance_ECUITokenChanged(bool isAnonymous, string cuiToken)
        {
            SyncSettingFile();
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, " invoked");
        }

        private void UpdateUIOnEvritraIDStatus()
        {
            bool isLoggedIn = EvritraIDManager.Instance.IsLoggedIn();
            SetVisibilityOfLogoff(isLoggedIn);
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" isLoggedIn: {isLoggedIn}");
        }

        /// <summary>
        /// Code 1 shows the logoff controls and every other code hides them.
        /// </summary>
        private void OnEvritraIDSwitched(int code)
        {
            if (code == 1)
            {
                SetVisibilityOfLogoff(true);
            }
            else
            {
                SetVisibilityOfLogoff(false);
            }
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" code: {code}");
        }

        /// <summary>
        /// Uses Dispatcher.Invoke so that callers can run on any thread. The call blocks until the
        /// UI thread has changed both elements.
        /// </summary>
        private void SetVisibilityOfLogoff(bool show)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (show)
                {
                    LogoffTB.Visibility = Visibility.Visible;
                    LogoffPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    LogoffTB.Visibility = Visibility.Collapsed;
                    LogoffPanel.Visibility = Visibility.Collapsed;
                }
            });
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" show: {show}");
        }

        /// <summary>
        /// EEnterSubView is a static event that fires for every subview. Only entering the settings
        /// view triggers a fresh sync and an update check.
        /// </summary>
        private void MeetingAssistantWindow_EEnterSubView(MainViewType obj)
        {
            if (obj == MainViewType.SettingView)
            {
                SyncSettingFile();
                CheckAppUpdate();
                Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
            }
        }

        /// <summary>
        /// Marked async but never awaits, so it runs to completion synchronously. When the upgrade
        /// controller has not been initialized, the page shows the current version as the latest
        /// instead of calling HasNewVersion.
        /// </summary>
        private async void CheckAppUpdate()
        {
            if (!Win32UpgradeController.Instance.IsInitialized)
            {
                ShowAppUpdateUI(AppUpdateStatus.AlreadyLatest);
                return;
            }
            if (Win32UpgradeController.Instance.HasNewVersion())
            {
                ShowAppUpdateUI(AppUpdateStatus.NewVersionFound);
            }
            else
            {
                ShowAppUpdateUI(AppUpdateStatus.AlreadyLatest);
            }
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        /// <summary>
        /// Paints MinBtn and SaveCloudBtn to match their check state from the markup, before
        /// SyncSettingFile overwrites that state from storage.
        /// </summary>
        private void InitUI()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (MinBtn.IsChecked == true)
                {
                    SetBackground(MinBtn, true);
                }
                else
                {
                    SetBackground(MinBtn, false);
                }
                if (SaveCloudBtn.IsChecked == true)
                {
                    SetBackground(SaveCloudBtn, true);
                }
                else
                {
                    SetBackground(SaveCloudBtn, false);
                }
            });
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        /// <summary>
        /// Wraps the sync so that its exceptions are logged rather than lost. Its callers discard
        /// the returned task.
        /// </summary>
        private async Task SyncSettingFile()
        {
            try
            {
                await _SyncSettingFileAsync();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name,
                   $"Exception: {e.Message}");
            }
        }

        /// <summary>
        /// Applies the stored values to the controls in a fixed order: saved path, minimize to
        /// tray, UE plan and auto start, all in one dispatcher call, and then the cloud-save flag
        /// fetched from the device service.
        /// </summary>
        private async Task _SyncSettingFileAsync()
        {
            // The check and the set below run before the first await. A second call from the UI
            // thread therefore sees the flag already set.
            if (_isSyncing)
            {
                //There is synchronization in progress, no need to continue.
                return;
            }
            _isSyncing = true;

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Do save path.
                string setting = SettingFile.ReadSetting(MeetingAssistantSetting.SettingItem.SavedPath);
                // When no path is stored and the text box is also empty, the default record folder
                // is created if needed, saved and shown. When no path is stored but the text box
                // already has text, nothing changes.
                if (string.IsNullOrEmpty(setting))
                {
                    if (SavedPathTB.Text == null || string.IsNullOrEmpty(SavedPathTB.Text))
                    {
                        string dir = SettingFile.RecordFileDefaultPath;
                        if (!System.IO.Directory.Exists(dir))
                        {
                            try
                            {
                                System.IO.Directory.CreateDirectory(dir);
                            }
                            catch (Exception e1)
                            {
                                Logger.Instance.Error(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name,
                              $"Exception: {e1.Message}");
                                _isSyncing = false;
                                // Leaves only the dispatcher delegate. The minimize, UE plan and
                                // auto start steps are skipped, but the cloud check after the
                                // delegate still runs.
                                return;
                            }
                        }
                        SettingFile.WriteSetting(MeetingAssistantSetting.SettingItem.SavedPath, dir);
                        SavedPathTB.Text = dir;
                    }
                }
                else
                {
                    SavedPathTB.Text = setting;
                }

                //Minimize
                setting = SettingFile.ReadSetting(MeetingAssistantSetting.SettingItem.MinimizeToTray);
                // An empty stored value is filled from the current check state. Otherwise only the
                // exact string "true" checks the box, and any other value unchecks it.
                if (string.IsNullOrEmpty(setting))
                {
                    if (MinBtn.IsChecked == true)
                    {
                        SettingFile.WriteSetting(MeetingAssistantSetting.SettingItem.MinimizeToTray, "true");
                    }
                    else
                    {
                        SettingFile.WriteSetting(MeetingAssistantSetting.SettingItem.MinimizeToTray, "false");
                    }
                }
                else
                {
                    if (setting == "true")
                    {
                        // Setting IsChecked raises the box's Checked or Unchecked event when the
                        // value actually changes.
                        MinBtn.IsChecked = true;
                    }
                    else
                    {
                        MinBtn.IsChecked = false;
                    }
                }

                // Do UE plan.
                string regString = RegistryManager.GetUEPlan();
                // An empty registry value is treated as off and written back as "0". Only "1"
                // counts as on, so a value such as "true" leaves the box unchecked.
                if (string.IsNullOrEmpty(regString))
                {
                    UEPlanBtn.IsChecked = false;
                    RegistryManager.SetUEPlan("0");
                }
                else
                {
                    if (regString == "1")
                    {
                        UEPlanBtn.IsChecked = true;
                    }
                    else
                    {
                        UEPlanBtn.IsChecked = false;
                    }
                }

                // Do Auto start.
                regString = RegistryManager.GetAutoStart();
                // Same rule as the UE plan: empty becomes "0" in the registry and the box is
                // unchecked, "1" checks it, and anything else unchecks it.
                if (string.IsNullOrEmpty(regString))
                {
                    AutoStartBtn.IsChecked = false;
                    RegistryManager.SetAutoStart("0");
                }
                else
                {
                    if (regString == "1")
                    {
                        AutoStartBtn.IsChecked = true;
                    }
                    else
                    {
                        AutoStartBtn.IsChecked = false;
                    }
                }
            });

            // Do save cloud.
            // Use task to avoid dead lock of wpf UI thread.
            try
            {
                // Awaited outside Dispatcher.Invoke, so the network call does not block the UI
                // thread while it waits.
                string result = await CheckSettingOfSaveToCloudAsync();
                Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" result: {result}");
            }
            finally
            {
                // Cleared even when the cloud check throws, so later syncs can still run.
                _isSyncing = false;
            }
        }

        /// <summary>
        /// Returns a short status string that the caller only logs: "cui token is invalid" or "cms
        /// info is null" when it stops early, and "done" after the check box has been updated.
        /// </summary>
        private async Task<string> CheckSettingOfSaveToCloudAsync()
        {
            // Without a token the device service is not queried, and the cloud check box keeps
            // whatever state it had.
            if (string.IsNullOrEmpty(HttpRequestAgent.CuiToken))
            {
                return "cui token is invalid";
            }
            Tuple<CMSDeviceList, bool> cmsResult = await CMSDevice.Instance.GetDeviceListAsync();
            if (cmsResult == null)
            {
                return "cms info is null";
            }
            // The second item of the device list result is taken as the account's cloud-save flag.
            bool isSaveInCloud = cmsResult.Item2;

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (isSaveInCloud)
                {
                    SettingFile.WriteSetting(MeetingAssistantSetting.SettingItem.SaveToCloud, "true");
                    // When the value changes, this raises the box's Checked or Unchecked event,
                    // which can reach SaveCloud and send the same value back to the device service
                    // and LudpWapper.
                    SaveCloudBtn.IsChecked = true;
                }
                else
                {
                    SettingFile.WriteSetting(MeetingAssistantSetting.SettingItem.SaveToCloud, "false");
                    SaveCloudBtn.IsChecked = false;
                }

                // Confirm latest save cloud setting.
                string last = SettingFile.ReadSetting(MeetingAssistantSetting.SettingItem.SaveToCloud);
                if (string.IsNullOrEmpty(last))
                {
                    if (SaveCloudBtn.IsChecked == true)
                    {
                        SettingFile.WriteSetting(MeetingAssistantSetting.SettingItem.SaveToCloud, "true");
                    }
                    else
                    {
                        SettingFile.WriteSetting(MeetingAssistantSetting.SettingItem.SaveToCloud, "false");
                    }
                }
                else
                {
                    if (last == "true")
                    {
                        SaveCloudBtn.IsChecked = true;
                    }
                    else
                    {
                        SaveCloudBtn.IsChecked = false;
                    }
                }
            });
            string result = "done";
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
            return result;
        }

        private void SetupTimer()
        {
            // Four seconds matches the toast animation: 0.5 s fade in, 3 s hold and 0.5 s fade
            // out, so the button comes back as the fade ends.
            AlreadyLatestToastTimer.Interval = new TimeSpan(0, 0, 0, 4, 0);
            AlreadyLatestToastTimer.Tick -= AlreadyLatestToastTimer_Tick;
            // Removing before adding keeps one Tick handler across repeated Loaded events.
            AlreadyLatestToastTimer.Tick += AlreadyLatestToastTimer_Tick;
        }

        private void AlreadyLatestToastTimer_Tick(object sender, EventArgs e)
        {
            // Restores the normal update button in place of the toast. Stopping the timer makes
            // this a one-shot after each Start.
            ShowAppUpdateUI(AppUpdateStatus.AlreadyLatest);
            AlreadyLatestToastTimer.Stop();
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        private void ChangePath_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            // Starts the folder picker at the saved path. The stored setting is read here, not the
            // text box.
            dialog.InitialDirectory = SettingFile.ReadSetting(MeetingAssistantSetting.SettingItem.SavedPath);
            dialog.IsFolderPicker = true;
            CommonFileDialogResult result = dialog.ShowDialog();
            if (result == CommonFileDialogResult.Ok)
            {
                // string.Equals compares ordinally, so a path that differs only in letter case
                // counts as a new folder. Picking the same folder returns early, before the log
                // line.
                if (string.Equals(SavedPathTB.Text, dialog.FileName))
                {
                    return;
                }
                SavedPathTB.Text = dialog.FileName;
                // The history root moves first, then the change is reported on the thread pool,
                // and the new path is saved last.
                HistoryManager.Instance.ChangeRootFolder(dialog.FileName);
                Task.Run(() => LudpWapper.Instance.SettingsChangePath());
                SettingFile.WriteSetting(MeetingAssistantSetting.SettingItem.SavedPath, dialog.FileName);
            }
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        /// <summary>
        /// The checked brush comes from the application resources and may be null if that key holds
        /// another type. The unchecked brush is parsed from a fixed ARGB string on every call.
        /// </summary>
        private void SetBackground(CheckBox checkBox, bool isChecked)
        {
            SolidColorBrush checkedColor = Application.Current.Resources["SettingView.CheckBox.Background"] as SolidColorBrush;
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (isChecked)
                {
                    checkBox.Background = checkedColor;
                }
                else
                {
                    checkBox.Background = (Brush)_brushConverter.ConvertFrom("#FFFFFFFF");
                }
            });
        }

        /// <summary>
        /// Repaints the box, saves "true", and reports the change through LudpWapper on a pool
        /// thread so the UI does not wait.
        /// </summary>
        private void MinBtn_Checked(object sender, RoutedEventArgs e)
        {
            SetBackground(MinBtn, true);
            SettingFile.WriteSetting(MeetingAssistantSetting.SettingItem.MinimizeToTray, "true");
            Task.Run(() => LudpWapper.Instance.SettingsAutoMiniWindow(true));
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        private void MinBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            SetBackground(MinBtn, false);
            SettingFile.WriteSetting(MeetingAssistantSetting.SettingItem.MinimizeToTray, "false");
            Task.Run(() => LudpWapper.Instance.SettingsAutoMiniWindow(false));
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        /// <summary>
        /// Shared by both cloud-save handlers. It does nothing until the control is initialized,
        /// which skips check-state changes that happen earlier, such as those set from markup.
        /// </summary>
        private void SaveCloud(bool doSave)
        {
            if (!this.IsInitialized)
            {
                return;
            }
            SetBackground(SaveCloudBtn, doSave);
            SettingFile.WriteSetting(MeetingAssistantSetting.SettingItem.SaveToCloud, doSave ? "true" : "false");
            // The task is started but not awaited, so the handler returns before the device
            // service answers.
            CMSDevice.Instance.SetCloudStoreAsync(doSave);
            Task.Run(() => LudpWapper.Instance.SettingsCloudSync(doSave));
        }

        private void SaveCloudBtn_Checked(object sender, RoutedEventArgs e)
        {
            SaveCloud(true);
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        private void SaveCloudBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            SaveCloud(false);
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        /// <summary>
        /// The IsInitialized guard skips changes made before the control is initialized. After
        /// that, each change writes "1" or "0" to the registry and reports it.
        /// </summary>
        private void UEPlanBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }
            SetBackground(UEPlanBtn, true);
            RegistryManager.SetUEPlan("1");
            Task.Run(() => LudpWapper.Instance.SettingsExperience(true));
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        private void UEPlanBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }
            SetBackground(UEPlanBtn, false);
            RegistryManager.SetUEPlan("0");
            Task.Run(() => LudpWapper.Instance.SettingsExperience(false));
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        /// <summary>
        /// Follows the same rule as the UE plan handlers, but for the auto-start registry value.
        /// </summary>
        private void AutoStartBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }
            SetBackground(AutoStartBtn, true);
            RegistryManager.SetAutoStart("1");
            Task.Run(() => LudpWapper.Instance.SettingsAutoStart(true));
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        private void AutoStartBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }
            SetBackground(AutoStartBtn, false);
            RegistryManager.SetAutoStart("0");
            Task.Run(() => LudpWapper.Instance.SettingsAutoStart(false));
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        /// <summary>
        /// Version.ToString gives all four parts of the assembly version, for example 2.1.0.0.
        /// </summary>
        private string GetAppVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Stores the state first, so that CheckUpdate_Click sees it even if drawing fails. The
        /// controls are then drawn on the UI thread. The AlreadyLatest and CheckingUpdate branches
        /// differ only in width, background and label, and only the toast branch hides the button.
        /// </summary>
        private void ShowAppUpdateUI(AppUpdateStatus updateStatus)
        {
            _appUpdateStatus = updateStatus;
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (updateStatus == AppUpdateStatus.AlreadyLatest)
                {
                    // show latest version
                    UpdateLongText.Text = StringResources.AppSetting_AlreadyLatest + " " + GetAppVersion();
                    UpdateBtn.Visibility = Visibility.Visible;
                    UpdateBtn.Width = 126;
                    UpdateBtn.Background = Application.Current.Resources["SettingView.CheckBox.Background"] as SolidColorBrush;
                    UpdateImg.Visibility = Visibility.Visible;
                    UpdateBtnContent.Visibility = Visibility.Visible;
                    UpdateBtnContent.Text = StringResources.AppSetting_CheckUpdate;
                    UpdateBtnContent.Margin = new Thickness(10, 0, 0, 0);
                    LatestVerToast.Visibility = Visibility.Hidden;
                }
                else if (updateStatus == AppUpdateStatus.CheckingUpdate)
                {
                    // show latest version
                    UpdateLongText.Text = StringResources.AppSetting_AlreadyLatest + " " + GetAppVersion();
                    UpdateBtn.Visibility = Visibility.Visible;
                    UpdateBtn.Width = 128;
                    UpdateBtn.Background = Application.Current.Resources["SettingView.UpdateButton.CheckingUpdate.Background"] as SolidColorBrush;
                    UpdateImg.Visibility = Visibility.Visible;
                    UpdateBtnContent.Visibility = Visibility.Visible;
                    UpdateBtnContent.Text = StringResources.AppSetting_CheckingUpdate;
                    UpdateBtnContent.Margin = new Thickness(10, 0, 0, 0);
                    LatestVerToast.Visibility = Visibility.Hidden;
                }
                else if (updateStatus == AppUpdateStatus.AlreadyLatestToast)
                {
                    // show latest version. present "already latest" toast
                    UpdateLongText.Text = StringResources.AppSetting_AlreadyLatest + " " + GetAppVersion();
                    UpdateBtn.Visibility = Visibility.Hidden;
                    LatestVerToast.Visibility = Visibility.Visible;
                    MakeAnnimation(LatestVerToast);
                    // Starts the 4 second timer whose Tick restores the AlreadyLatest layout after
                    // the animation.
                    AlreadyLatestToastTimer.Start();
                }
                else if (updateStatus == AppUpdateStatus.NewVersionFound)
                {
                    // show found version
                    UpdateInfoData data = Win32UpgradeController.Instance.GetUpdateInfoData();
                    UpdateLongText.Text = StringResources.AppSetting_FindUpdate + " " + data.Version;
                    UpdateBtn.Visibility = Visibility.Visible;
                    UpdateBtn.Width = 100;
                    UpdateImg.Visibility = Visibility.Collapsed;
                    UpdateBtnContent.Visibility = Visibility.Visible;
                    UpdateBtnContent.Text = StringResources.AppSetting_UpdateNow;
                    UpdateBtnContent.Margin = new Thickness(0, 0, 0, 0);
                    LatestVerToast.Visibility = Visibility.Hidden;
                }
                else
                {
                    string latest = StringResources.AppSetting_AlreadyLatest;
                    UpdateLongText.Text = latest + " " + GetAppVersion();
                    UpdateBtn.Visibility = Visibility.Visible;
                    UpdateBtn.Width = 100;
                    UpdateImg.Visibility = Visibility.Collapsed;
                    UpdateBtnContent.Visibility = Visibility.Visible;
                    UpdateBtnContent.Text = StringResources.AppSetting_CheckUpdate;
                    UpdateBtnContent.Margin = new Thickness(0, 0, 0, 0);
                    LatestVerToast.Visibility = Visibility.Hidden;
                }
            });
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, 
                $" updateStatus: {updateStatus}");
        }

        /// <summary>
        /// Element being animated, kept so that the chained Completed handlers can target it.
        /// </summary>
        UIElement _target;
        /// <summary>
        /// First stage of the toast: the element slides down 70 units while fading from 0 to 1 over
        /// 0.5 s. ShowSb_Completed then starts the next stage.
        /// </summary>
        private void MakeAnnimation(UIElement target)
        {
            _target = target;
            TimeSpan sp = TimeSpan.FromSeconds(0.5);
            TranslateTransform transform = new TranslateTransform();
            target.RenderTransform = transform;
            DoubleAnimation _d_move = new DoubleAnimation(0, 70, sp);
            transform.BeginAnimation(TranslateTransform.YProperty, _d_move);
            DoubleAnimation move = new DoubleAnimation()
            {
                From = 0,
                To = 1,
                AutoReverse = false,
                Duration = sp, //Time of show
            };
            Storyboard show_sb = new Storyboard
            {
                Children = { move },
            };
            Storyboard.SetTargetProperty(show_sb, new PropertyPath("Opacity"));
            Storyboard.SetTarget(show_sb, target);
            show_sb.Completed += ShowSb_Completed;
            show_sb.Begin();
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        /// <summary>
        /// Second stage: opacity stays at 1 for 3 s, then KeepShowSb_Completed fades it out.
        /// </summary>
        private void ShowSb_Completed(object sender, EventArgs e)
        {
            DoubleAnimation doubleAnimation = new DoubleAnimation()
            {
                From = 1,
                To = 1,
                AutoReverse = false,
                Duration = TimeSpan.FromSeconds(3d), //Time of show
            };
            Storyboard show_sb = new Storyboard();
            show_sb.Children.Add(doubleAnimation);
            Storyboard.SetTargetProperty(show_sb, new PropertyPath("Opacity"));
            if (_target != null)
            {
                Storyboard.SetTarget(show_sb, _target);
            }
            show_sb.Completed += KeepShowSb_Completed;
            show_sb.Begin();
        }

        /// <summary>
        /// Last stage: fades from 1 to 0 over 0.5 s. No handler follows, so the
        /// AlreadyLatestToastTimer tick is what swaps the button back in.
        /// </summary>
        private void KeepShowSb_Completed(object sender, EventArgs e)
        {
            DoubleAnimation doubleAnimation = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                AutoReverse = false,
                Duration = TimeSpan.FromSeconds(0.5),
            };
            Storyboard show_sb = new Storyboard();
            show_sb.Children.Add(doubleAnimation);
            Storyboard.SetTargetProperty(show_sb, new PropertyPath("Opacity"));
            if (_target != null)
            {
                Storyboard.SetTarget(show_sb, _target);
            }
            show_sb.Begin();
        }

        /// <summary>
        /// In the AlreadyLatest state a click checks for an update; the checking state is replaced
        /// in the same call by either the found-version layout or the toast. In the NewVersionFound
        /// state a click shows the mask and starts the update.
        /// </summary>
        private void CheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (!Win32UpgradeController.Instance.IsInitialized)
            {
                ShowAppUpdateUI(AppUpdateStatus.AlreadyLatest);
                return;
            }
            if (_appUpdateStatus == AppUpdateStatus.AlreadyLatest)
            {
                ShowAppUpdateUI(AppUpdateStatus.CheckingUpdate);
                if (Win32UpgradeController.Instance.HasNewVersion())
                {
                    ShowAppUpdateUI(AppUpdateStatus.NewVersionFound);
                }
                else
                {
                    ShowAppUpdateUI(AppUpdateStatus.AlreadyLatestToast);
                }
            }
            else if (_appUpdateStatus == AppUpdateStatus.NewVersionFound)
            {
                mask.Visibility = Visibility.Visible;
                Win32UpgradeController.Instance.StartUpdate();
            }
        }

        private void Guide_Click(object sender, RoutedEventArgs e)
        {
            // Open guide url.
            System.Diagnostics.Process.Start("https://www.guide.example/");
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // A new Utility instance is created for each click.
            Utility.Utility utility = new Utility.Utility();
            utility.SetAboutWindow(true);
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }

        private void Logoff_Click(object sender, RoutedEventArgs e)
        {
            // The dialog request is raised only when there are subscribers. With none, the click
            // only logs.
            if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs
                {
                    ToView = Evritra.Voice.VoiceViewModel.ViewType.LogoffView,
                });
            }
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, $" invoked");
        }
    }
}
