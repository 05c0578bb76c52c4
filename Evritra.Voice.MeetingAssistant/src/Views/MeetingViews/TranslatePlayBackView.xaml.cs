/*
 * Drives a page that plays back a recorded meeting and shows its transcript lines, using one view
 * model taken from ViewModelManager that other views share and whose events are wired in the
 * constructor. Records reach the page either through LoadAudioPlayerEvent, which loads
 * RecordAudioPlayer for plain playback, or through LoadHistory, which loads the transcript and
 * PlayerControl; Back_Click and the transcription flow move between sub-views by saving
 * CurrentView into LastView and restoring it. Offline transcription is started through
 * HistoryManager with TranscriptionCb as its status handler, which reloads the page when refining
 * finishes. Keyword search marks matches as "start,length" pairs in each line's DisplayTextArgs
 * and records every match in SearchIndexList, which the up and down buttons step through with
 * wrap-around. The LineTextArgs attached property turns those args into painted backgrounds in
 * each line's RichTextBox, and edits in a box flow back into the line's display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Evritra.Voice.MeetingAssistant.Controls;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.ViewModel.TranscribeMain;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.Common;
using Evritra.Voice.Common.LUDP;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.ViewModel.common;
using Evritra.Voice.Notification;
using System.Threading.Tasks;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Runtime.InteropServices;
using Evritra.Voice.VoiceViewModel.ViewModel.Transcribe;
using System.Windows.Documents;
using Evritra.Voice.VoiceViewModel.ViewModel;
using System.Windows.Interop;
using System.Windows.Media;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using Image = System.Windows.Controls.Image;
using ListViewItem = System.Windows.Controls.ListViewItem;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using Brushes = System.Windows.Media.Brushes;
using Menu = System.Windows.Controls.Menu;
using TextBlock = System.Windows.Controls.TextBlock;
using Cursors = System.Windows.Input.Cursors;
using Path = System.IO.Path;
using CheckBox = System.Windows.Controls.CheckBox;
using TranscriptionStatus = Evritra.Voice.VoiceEngine.TranscriptionStatus;

namespace Evritra.Voice.MeetingAssistant.Views.MeetingViews
{
    /// <summary>
    /// TranslatePlayBackView.xaml 的交互逻辑
    /// </summary>
    public partial class TranslatePlayBackView : UserControl
    {
        private const string ClassName = "TranslatePlayBackView";

        /// <summary>
        /// Read once in the constructor from ViewModelManager.TranslatePalyBackViewModelInstance,
        /// so this page shares its state with anything else that reads that property;
        /// ExportButton_Click reads the same property directly.
        /// </summary>
        private HistoryEditViewModel _viewModel;
        public TranslatePlayBackView()
        {
            // Each handler below is removed before it is added, so a handler of this instance is
            // never attached twice to the same event; DataContext is set only after the view-model
            // events are wired.
            Logger.Instance.Info(ClassName, "TranslatePlayBackView Initial");
            InitializeComponent();
            _viewModel = ViewModelManager.Instance.TranslatePalyBackViewModelInstance;


            _viewModel.LoadAudioPlayerEvent -= LoadAudioPlayerEvent;
            _viewModel.PlayPositionEvent -= _viewModel_PlayPositionEvent;
            _viewModel.ScrollListEvent -= _viewModel_ScrollListEvent;
            _viewModel.ResetAudioPlayer -= _viewModel_ResetAudioPlayer;

            _viewModel.LoadAudioPlayerEvent += LoadAudioPlayerEvent;
            _viewModel.PlayPositionEvent += _viewModel_PlayPositionEvent;
            _viewModel.ScrollListEvent += _viewModel_ScrollListEvent;
            _viewModel.ResetAudioPlayer += _viewModel_ResetAudioPlayer;

            this.DataContext = _viewModel;

            // LoadHistory also answers the translate view model's LoadHistoryEvent, so records
            // opened from there arrive with a source language, unlike the rename path, which
            // passes null.
            ViewModelManager.Instance.TranslateViewModelInstance.LoadHistoryEvent -= LoadHistory;
            ViewModelManager.Instance.TranslateViewModelInstance.LoadHistoryEvent += LoadHistory;
            _viewModel.RecordProcessEvent -= RecordProcessEventHandler;
            _viewModel.RecordProcessEvent += RecordProcessEventHandler;

            TranscribeHover.TranscribeEvent -= TranscribeHover_TranscribeEvent;
            TranscribeHover.TranscribeEvent += TranscribeHover_TranscribeEvent;
            AudioPlayerSpeedControl.SpeedChangeEvent -= AudioPlayerSpeedControl_SpeedChangeEvent;
            AudioPlayerSpeedControl.SpeedChangeEvent += AudioPlayerSpeedControl_SpeedChangeEvent;
            Logger.Instance.Info(ClassName, "After TranslatePlayBackView Initial");
        }

        private void _viewModel_ResetAudioPlayer(bool obj)
        {
            // Resets both players, whatever the flag passed in.
            PlayerControl.Reset();
            RecordAudioPlayer.Reset();
        }

        private void _viewModel_ScrollListEvent(bool obj)
        {
            // Runs through Dispatcher.Invoke so the event can be raised from a thread other than
            // the UI thread, and the raiser waits until the scroll is done. True brings the view
            // model's SelectedItem into view; false looks up the ScrollViewer named
            // ContentScrollViewer in the list's template and scrolls it to the top, doing nothing
            // when the template has no element of that name.
            this.Dispatcher.Invoke(() =>
            {
                if (obj)//Scroll to the location of selected item
                {
                    TranslateListBox.ScrollIntoView(_viewModel.SelectedItem);
                }
                else//Scroll to the top 
                {
                    var scrollViewer = TranslateListBox.Template.FindName("ContentScrollViewer", TranslateListBox) as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        scrollViewer.ScrollToTop();
                    }
                }
            });


        }

        /// <summary>
        /// Change the time of record playback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _viewModel_PlayPositionEvent(object sender, PlayEventArgs e)
        {
            var position = e.PlayPosition;
            // Only PlayerControl is moved to the new position; RecordAudioPlayer keeps its own
            // position.
            PlayerControl.PlayFromPosition(position);
        }

        /// <summary>
        /// The events of viewmodel callback
        /// 1.When triggering the Play in the context menu of the Play Back view, ProcessAction.Play is triggered
        /// 2.When triggering the Rename in the context menu of the Play Back view, ProcessAction.Rename is triggered
        /// 3.When triggering the Transcribe in the context menu of the Play Back view, ProcessAction.Translate is triggered
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void RecordProcessEventHandler(HistoryProperty arg1, ActionType arg2)
        {
            // The record and the Translate sub-view are set before the action is examined, so even
            // an action that matches none of the branches below leaves the page pointing at arg1.
            _viewModel.currentHistory = arg1;
            _viewModel.CurrentView = PlayBackView.Translate;

            if (arg2 == ActionType.Play)
            {
                LoadAudioPlayerEvent(arg1);
            }
            else if (arg2 == ActionType.Rename)
            {
                // Rename clears ItemNameChanged before loading, so a later Back refreshes the
                // history list only if something sets the flag after this load; the transcript is
                // loaded with a null source language.
                _viewModel.ItemNameChanged = false;
                LoadHistory(arg1, null);

                // The TranscribeBubble setting is compared with the exact string "true", so any
                // other value shows the bubble dialog. Only an explicit true answer writes "true",
                // after which later renames skip the dialog; a false or null answer leaves the
                // setting as it was, so the dialog shows again next time.
                MeetingAssistantSetting setting = MeetingAssistantSetting.Instance;
                string result = setting.ReadSetting(MeetingAssistantSetting.SettingItem.TranscribeBubble);
                if (!string.Equals(result, "true"))
                {
                    var e2 = new ChangeViewEventArgs
                    {
                        ToView = ViewType.TranscribeBubble,
                        Owner = ViewType.MainView
                    };
                    bool? it_s_OK_boolean = ViewModelManager.Instance.ShowMessageDialogEvent(e2);
                    if (it_s_OK_boolean.HasValue && it_s_OK_boolean.Value)
                    {
                        setting.WriteSetting(MeetingAssistantSetting.SettingItem.TranscribeBubble, "true");
                    }
                }

            }
            else if (arg2 == ActionType.Transcribe)
            {
                // Goes through the same flow as the hover's button. Because CurrentView was set to
                // Translate above, that flow saves Translate as LastView, and Back from the
                // transcription view then returns the main window to the history list.
                TranscribeHover_TranscribeEvent(PlayBackView.TranscribeView);
            }
        }

        /// <summary>
        /// Trigger the Play action in the context menu of the Playbackview
        /// </summary>
        /// <param name="obj"></param>
        private void LoadAudioPlayerEvent(HistoryProperty obj)
        {
            // Works on RecordAudioPlayer, not PlayerControl: it is reset first, and its duration
            // and recording path are set on the view model before LoadAudioPlayer runs at the end
            // of the method.
            RecordAudioPlayer.Reset();
            _viewModel.AudioDuration = obj.Duration;
            _viewModel.AudioPath = HistoryManager.Instance.GetRecordingPath(obj);

            // LastView and CurrentView both become BasicView, so a transcription started from here
            // saves BasicView as the view to return to, and Back from the transcription view lands
            // back on this player.
            _viewModel.LastView = PlayBackView.BasicView;
            _viewModel.CurrentView = PlayBackView.BasicView;
            _viewModel.Title = obj.Name;
            _viewModel.RecordName = obj.Name;
            _viewModel.CanTranscribe = true;
            _viewModel.ItemNameChanged = false;

            //Different import paths, there are different key values in LDP
            _viewModel.UpdateHistoryLocation(obj);

            // The main window is switched to the playback page before the player loads, and
            // LudpWapper records the playback afterwards.
            ViewModelManager.Instance.MeetingAssistantViewModelInstance.CurrentViewType = MainViewType.PlaybackView;
            RecordAudioPlayer.LoadAudioPlayer();
            //Click Play to record the LEBar event
            LudpWapper.Instance.RecordsPlaybackRecording();
        }

        private void AudioPlayerSpeedControl_SpeedChangeEvent(Speed obj)
        {
            // The icon change is queued with BeginInvoke on the application dispatcher, so the
            // handler returns at once. Each of the six listed Speed values selects its own icon
            // image, and any other value falls back to the same image as XX; the speed popup is
            // closed in every case.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (obj)
                {
                    case Speed.X:
                        SpeedBtn.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_50PerSpeed.png"));
                        break;
                    case Speed.Xx:
                        SpeedBtn.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_75PerSpeed.png"));
                        break;
                    case Speed.XX:
                        SpeedBtn.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_100PerSpeed.png"));
                        break;
                    case Speed.XXx:
                        SpeedBtn.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_125PerSpeed.png"));
                        break;
                    case Speed.XXX:
                        SpeedBtn.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_150PerSpeed.png"));
                        break;
                    case Speed.XXXX:
                        SpeedBtn.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_200PerSpeed.png"));
                        break;
                    default:
                        SpeedBtn.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_100PerSpeed.png"));
                        break;
                }
                AudioSpeedPopup.IsOpen = false;
            }));
        }
        /// <summary>
        /// Called from the translate view model's LoadHistoryEvent, after a rename, when
        /// transcription finishes, and when the result language changes; sourceLanguage is passed
        /// on to LoadHistoryData unchanged and is null from the rename path.
        /// </summary>
        public void LoadHistory(HistoryProperty obj,string sourceLanguage)
        {
            if (obj != null)
            {
                // Search state is cleared before anything is loaded, and the search box goes back
                // to spanning two columns, as it does when the keyword is empty. The sub-view is
                // then set to Purchase and the record's location updated before the main window
                // changes.
                Grid.SetColumnSpan(txtSearchKey, 2);
                _viewModel.ResetSearchText();
                _viewModel.Title = obj.Name;
                PlayerControl.Reset();
                _viewModel.ResetFileStoreFlag();
                _viewModel.CurrentView = PlayBackView.Purchase;

                _viewModel.UpdateHistoryLocation(obj);
                // When the main window is elsewhere, EnterSpecificView first switches it to the
                // history list and the next step moves it on to the playback page; when it is
                // already on the list, only the second step runs.
                if (ViewModelManager.Instance.MeetingAssistantViewModelInstance.CurrentViewType!=MainViewType.HistoryListView)
                {
                    ViewModelManager.Instance.MainEnterViewModelInstance.EnterSpecificView(MainViewType.HistoryListView);
                }

                ViewModelManager.Instance.MeetingAssistantViewModelInstance.CurrentViewType = MainViewType.PlaybackView;
                // The data is loaded through the shared view-model instance before PlayerControl
                // loads, so the player is loaded after the record's data.
                ViewModelManager.Instance.TranslatePalyBackViewModelInstance.LoadHistoryData(obj, sourceLanguage);
                PlayerControl.LoadAudioPlayer();
                //Translation Events in LEBar 
                if (obj.Type == MeetingType.FileTranscription)
                {
                    LudpWapper.Instance.RecordsPlaybackTranscription();
                }
                else
                {
                    LudpWapper.Instance.RecordsPlaybackTranslation();
                }
            }
            else
            {
                // A null record returns to the history list: PlayerControl is reset and the
                // sub-view set to Translate, while RecordAudioPlayer is left as it was.
                PlayerControl.Reset();
                _viewModel.CurrentView = PlayBackView.Translate;
                ViewModelManager.Instance.MeetingAssistantViewModelInstance.CurrentViewType = MainViewType.HistoryListView;
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }

        /// <summary>
        /// Processing for the return event, different views may trigger different return logic
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // StoreFile(false) runs before any view change, while the current record and its lines
            // are still loaded; DelBtn_Click calls this method before deleting, so this store
            // happens first there too.
            _viewModel.StoreFile(false);
            // Leaving the transcription view restores LastView and resets LastView to BasicView.
            // Example: a transcription started through RecordProcessEventHandler's Transcribe
            // action saved Translate, so CurrentView becomes Translate and the main window goes to
            // the history list; one started from the basic player saved BasicView, so the page
            // stays on the playback view.
            if (_viewModel.CurrentView == PlayBackView.TranscribeView)
            {
                _viewModel.CurrentView = _viewModel.LastView;
                _viewModel.LastView = PlayBackView.BasicView;
                if (_viewModel.CurrentView == PlayBackView.Translate)
                {
                    ViewModelManager.Instance.MeetingAssistantViewModelInstance.CurrentViewType = MainViewType.HistoryListView;
                }

            }
            else
            {
                // From any other sub-view both players are reset and the page returns to the list;
                // the list is refreshed only when ItemNameChanged was set, for example by
                // LocationCombox_DropDownClosed.
                PlayerControl.Reset();
                RecordAudioPlayer.Reset();
                _viewModel.CurrentView = PlayBackView.Translate;
                ViewModelManager.Instance.MeetingAssistantViewModelInstance.CurrentViewType = MainViewType.HistoryListView;

                if (_viewModel.ItemNameChanged)
                {
                    ViewModelManager.Instance.RecordsViewModelInstance.RefreshHistoryList();
                }

            }
        }

        private void LocationCombox_DropDownClosed(object sender, EventArgs e)
        {
            // The folder-name error, horizontal offset and folder-creation state are reset on
            // every close, even when no record is loaded. The first entry of RecordsLocationList
            // is passed to Move as null; any other entry is passed by its string form.
            _viewModel.DisplayFolderNameErrControl = false;
            _viewModel.HorizontalAdjust = 0;
            _viewModel.ResetCreateFolder();

            if (_viewModel.currentHistory != null)
            {
                var comboBox = sender as ComboBox;
                var directoryName = comboBox?.SelectedItem?.ToString();
                //recordslocation_list first item is default record path
                if (directoryName == _viewModel.RecordsLocationList[0])
                {
                    directoryName = null;
                }
                // Move runs on every drop-down close while a record is loaded, whether or not the
                // selection changed (unchanged, it is the record's own folder, which Move leaves it
                // in), and marks the list for refresh on Back.
                HistoryManager.Instance.Move(_viewModel.currentHistory, directoryName);
                _viewModel.ItemNameChanged = true;
            }
        }

        private void RecordsLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// Callback for transcription status and transcription progress
        /// </summary>
        /// <param name="item"></param>
        /// <param name="process"></param>
        /// <param name="status"></param>
        public void TranscriptionCb(HistoryProperty item, int process, TranscriptionStatus status)
        {

            // Status for other records reaches this handler too, but only the record whose ItemID
            // equals the loaded record's is acted on. The failure branch and the reload are queued
            // with BeginInvoke so neither blocks the caller, while progress values are written to
            // the view model directly.
            if (item?.ItemID == _viewModel.currentHistory?.ItemID)
            {
                //transcrition failed
                if (status == TranscriptionStatus.FailToTranscription)
                {
                    // On failure the error dialog is shown when a dialog handler exists, and the
                    // page goes back to LastView either way; the return only ends the queued
                    // action.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //prompt must be returned directly and the main thread cannot wait
                        if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
                        {
                            var args = new ChangeViewEventArgs
                            {
                                ToView = ViewType.NormalOfflineErrorBubble,
                                MessageDialogType = Dialog_Type.NormalDialog,
                                MainMessage = StringResources.OfflineTranscribeError,
                                Owner = ViewType.MainView,
                                YesBtn_Text = StringResources.Dialog_Yes,
                                NoBtn_Text = StringResources.Dialog_No
                            };
                            ViewModelManager.Instance.ShowMessageDialogEvent(args);
                        }
                        _viewModel.CurrentView = _viewModel.LastView;

                        return;
                    }));

                }
                //transcrition success
                else if (status == TranscriptionStatus.FinishRefining)
                {
                    // On success the record's location is updated first. The transcript is
                    // reloaded with the current transcription language only when the main window
                    // shows the playback page and the sub-view is still the transcription view, so
                    // a user who has already gone Back is not brought back to the transcript.
                    _viewModel.UpdateHistoryLocation(item);
                    if (//Issue:If you trigger the Play in the context menu of the Playback view,
                        //while the same item is being transcribed in the Cannbas,
                        //then its Transcription task was ongoing,at this point, there will be a message=,
                        //but the translate playback view will neither refresh nor restore to the list view
                        ViewModelManager.Instance.MeetingAssistantViewModelInstance.CurrentViewType == MainViewType.PlaybackView &&
                        _viewModel.CurrentView == PlayBackView.TranscribeView)
                    {

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            LoadHistory(_viewModel.currentHistory, _viewModel.LanguageConfig.CurrentTranscribeLanguage.ID);
                        }));

                    }
                    // The balance refresh runs on a pool thread and any exception is dropped.
                    // After GetAvailableTimeAsync(true) completes, AllBalanceValue, which this
                    // page elsewhere converts with TimeSpan.FromSeconds, is compared with 300, and
                    // only a larger value resets the translate view model's low-balance state.
                    Task.Run(async () =>
                    {
                        try
                        {
                            //In order to refresh the display time of the translated text immediately,
                            //there is a 10s delay for the update logic of the interface, i.e. a timed task, to update it.
                            //Updating the balance immediately results in the time on the translated text being updated first
                            await BalanceManager.Instance.GetAvailableTimeAsync(true);
                            if (BalanceManager.Instance.CurrentAccount.AllBalanceValue > 300)
                            {
                                ViewModelManager.Instance.TranslateViewModelInstance.ResetLowBalance();
                            }
                        }
                        catch
                        {
                            //ignored
                        }

                    });
                }
                else
                {
                    // Any other status counts as progress: the tip text is set and process becomes
                    // ProgressValue as given.
                    _viewModel.ProgressTips = StringResources.TranscribeProgressTips;
                    _viewModel.ProgressValue = process;
                }
            }

        }

        /// <summary>
        /// Transcription Hover view callback for Transcription,Buy and Translate the Current Record
        /// 1)If there is no transcription result for the current record, the transcription will start;
        ///2)If there is already a transcritption result for the current record, the user is asked again, discarded or not
        /// </summary>
        /// <param name="obj"></param>
        private void TranscribeHover_TranscribeEvent(PlayBackView obj)
        {

            //First,judge whether the transcription file exists

            string[] existFiles = HistoryManager.Instance.ExistTranscriptionList(_viewModel.currentHistory);
            //If exists, ask whether to transcribe again, overwrite it
            if (existFiles != null && existFiles.Contains(_viewModel.LanguageConfig.CurrentTranscribeLanguage.ID) && ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                var args = new ChangeViewEventArgs
                {
                    ToView = ViewType.ConfirmRefreshCanvasTranslation,
                    MainMessage = StringResources.TranscribeOverwritePrompt,
                    SubMessage = null,
                    MessageDialogType = Dialog_Type.NormalDialog,
                    Owner = ViewType.MainView,
                    YesBtn_Text = StringResources.TranscribeOk,
                    NoBtn_Text = StringResources.Cancel,
                    Data=true
            };
                bool? response = ViewModelManager.Instance.ShowMessageDialogEvent(args);
                if (response.HasValue && !response.Value)
                {
                    return;
                }
            }
            //Transcribe again, close saving transcription results
            _viewModel.StoreFile(false);

            // Progress starts at 0 and the hover popup is closed through Dispatcher.Invoke before
            // the balance check, so the popup closes whichever branch follows.
            _viewModel.ProgressValue = 0;
            _viewModel.Title = _viewModel.currentHistory.Name;
            Application.Current.Dispatcher.Invoke(() =>
            {
                TranscribeButtonHover.IsOpen = false;
            });
            //When the remaining transcription time is less than the length,you will be asked to purchase
            if (TimeSpan.FromSeconds(BalanceManager.Instance.CurrentAccount.AllBalanceValue) < _viewModel.AudioDuration)
            {
                // AllBalanceValue is read as seconds: a balance of 600 gives 10 minutes, so a
                // 12-minute recording gets the insufficient-time prompt and none of the view state
                // below changes, while a 10-minute recording is not shorter than the balance and
                // goes on to transcription.
                if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
                {
                    var args = new ChangeViewEventArgs
                    {
                        ToView = ViewType.TranscribeTimeInsufficientPrompt
                    };
                    ViewModelManager.Instance.ShowMessageDialogEvent(args);
                }
            }
            else
            {

                // A record already being transcribed is not started again; its current progress
                // from HistoryOfflineTrans is shown instead. TranscriptionCb is registered as the
                // status handler just before a new transcription starts.
                if (_viewModel.currentHistory != null)
                {
                    //Trigger the logic for HistoryManager's offline transcription, offline for the current Item
                    if (!HistoryManager.Instance.IsTranscribing(_viewModel.currentHistory))
                    {

                        HistoryManager.Instance.SetTranscriptionStatusHandler(TranscriptionCb);
                        HistoryManager.Instance.OfflineTranscription(_viewModel.currentHistory, _viewModel.LanguageConfig.CurrentTranscribeLanguage.ID);
                     
                    }
                    else
                    {
                        _viewModel.ProgressValue = HistoryOfflineTrans.Instance.GetProcess(_viewModel.currentHistory);
                    }
                }
                // The current sub-view is saved as LastView before switching to the transcription
                // view; Back_Click and a failed transcription both return to it.
                _viewModel.LastView = _viewModel.CurrentView;
                _viewModel.CurrentView = PlayBackView.TranscribeView;
                ViewModelManager.Instance.MeetingAssistantViewModelInstance.CurrentViewType = MainViewType.PlaybackView;
            }
        }

        /// <summary>
        /// Callback for menu option Transcribe of the Playback view
        /// 1)If there is no transcription result for the current record, directly start Transcribe;
        /// 2)If there is already a transcritption result for the current record, the user is asked again, discarded or not
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tanscribe_Click(object sender, RoutedEventArgs e)
        {
            //Determine whether to log in, and if not, collapse and then pop up the login box
            var evritraIDData = EvritraIDManager.Instance.GetEvritraIDData();
            // A missing ID record or an empty EvritraID opens the login and returns, leaving the
            // hover and the button state untouched.
            if (evritraIDData == null || string.IsNullOrEmpty(evritraIDData?.EvritraID))
            {
                EvritraIDManager.Instance.Login();
                return;
            }
            //Transcribe hover view IsTranscribing prompt
            _viewModel.IsTranscribing = HistoryManager.Instance.IsTranscribing(_viewModel.currentHistory);
            // The hover is toggled, so a second click closes it; the button fields below are
            // refreshed on both clicks.
            TranscribeButtonHover.IsOpen = !TranscribeButtonHover.IsOpen;

            //Change the transcription text button status view information,
            //Free weight new,
            //whether the current record item has free transcription time again,
            //The remaining time record and the remaining amount of Transcription
            _viewModel.IsTranscribeFree = ViewModelManager.Instance.MainEnterViewModelInstance.HasFreeImg;
            // The button has three states, checked in order. Free transcription wins whatever the
            // balance. Otherwise the balance, read as seconds, is compared with the recording's
            // length: 240 seconds of balance against a 6-minute recording gives the purchase text
            // with the free-transcription image, while a balance at least as long as the recording
            // gives the normal image and text.
            _viewModel.TranscribeLeftDurationStr = BalanceManager.Instance.CurrentAccount.AllBalanceStr;
            _viewModel.TranscribeLeftDuration = TimeSpan.FromSeconds(BalanceManager.Instance.CurrentAccount.AllBalanceValue);

            if (_viewModel.IsTranscribeFree)
            {
                _viewModel.TranscribeImg = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/Meetings/img_FreeTranscribe.png", UriKind.RelativeOrAbsolute));
                _viewModel.TranscribeBtnText = StringResources.TranscribeText;
            }
            else if (_viewModel.TranscribeLeftDuration < _viewModel.AudioDuration)
            {
                _viewModel.TranscribeImg = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/Meetings/img_FreeTranscribe.png", UriKind.RelativeOrAbsolute));
                _viewModel.TranscribeBtnText = StringResources.TranscribePurchase;
            }
            else
            {
                _viewModel.TranscribeImg = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/Meetings/img_Transcribe.png", UriKind.RelativeOrAbsolute));
                _viewModel.TranscribeBtnText = StringResources.TranscribeText;
            }
        }
        /// <summary>
        /// Callback for the Delete button of the Playback view
        /// 1)Received the Delete callback, collapse the Export popup, then pop up the Delete popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Del_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the delete popup, so a second click closes it.
            DelPopup.IsOpen = !DelPopup.IsOpen;
        }

        /// <summary>
        /// Callback for the Delete button of the Delete popup: after the records view's confirm
        /// dialog, the page goes back to the list as Back does, and the record is deleted.
        /// </summary>
        private void DelBtn_Click(object sender, RoutedEventArgs e)
        {
            // The popup closes first. Only an answer of exactly true deletes; false, null or the
            // lack of a dialog handler leaves the record untouched.
            DelPopup.IsOpen = false;
            if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                var args = new ChangeViewEventArgs
                {
                    ToView = ViewType.INFO_DIALOG,
                    MainMessage = StringResources.Records_MakesureDelete,
                    Title = StringResources.Dialog_Confirm_Title,
                    MessageDialogType = Dialog_Type.ONLY_ONE_BUTTON,
                    Owner = ViewType.MainView,
                    YesBtn_Text = StringResources.DelText,
                    NoBtn_Text = StringResources.Cancel,
                    Data = false
                };
                if (true == ViewModelManager.Instance.ShowMessageDialogEvent(args))
                {
                    // Back leaves for the list from any view but the transcription one.
                    _viewModel.CurrentView = PlayBackView.Translate;
                    Back_Click(sender, e);
                    // The delete comes after Back_Click, so Back's StoreFile(false) and player
                    // resets run before the record is removed; the list is then refreshed after
                    // the deletion, whatever Back did.
                    HistoryManager.Instance.MeetingDelete(_viewModel.currentHistory);
                    ViewModelManager.Instance.RecordsViewModelInstance.RefreshHistoryList();
                }
            }
        }
        /// <summary>
        /// A line's text box (Tag "True" for the source side) shows the line's text with the
        /// highlight, search and search-focus marks of its DisplayTextArgs, again on each new args.
        /// </summary>
        public static readonly DependencyProperty LineTextArgsProperty = DependencyProperty.RegisterAttached(
            "LineTextArgs", typeof(ZDEL_MeetingHistoryContentItem.DisplayTextArgs), typeof(TranslatePlayBackView), new PropertyMetadata(null, OnLineTextArgsChanged));

        public static ZDEL_MeetingHistoryContentItem.DisplayTextArgs GetLineTextArgs(DependencyObject box)
        {
            // Plain accessors for the attached property; the box may be any dependency object
            // here, but OnLineTextArgsChanged casts it to RichTextBox.
            return (ZDEL_MeetingHistoryContentItem.DisplayTextArgs)box.GetValue(LineTextArgsProperty);
        }

        public static void SetLineTextArgs(DependencyObject box, ZDEL_MeetingHistoryContentItem.DisplayTextArgs args)
        {
            box.SetValue(LineTextArgsProperty, args);
        }

        /// <summary>
        /// True only while OnLineTextArgsChanged rebuilds a box's document, so LineText_TextChanged
        /// ignores the text changes that the rebuild and painting cause. It is static, so one flag
        /// covers every box on every page.
        /// </summary>
        private static bool _isShowingLine;

        private static void OnLineTextArgsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs when a box receives a different args object; nothing happens when the box's
            // DataContext is not a ZDEL_MeetingHistoryContentItem or the new args are null. The
            // document is replaced by one paragraph holding the source text when Tag is the string
            // "True" and the target text otherwise, with null shown as empty.
            RichTextBox box = (RichTextBox)d;
            ZDEL_MeetingHistoryContentItem.DisplayTextArgs args = e.NewValue as ZDEL_MeetingHistoryContentItem.DisplayTextArgs;
            if (!(box.DataContext is ZDEL_MeetingHistoryContentItem item) || args == null)
            {
                return;
            }
            _isShowingLine = true;
            box.Document = new FlowDocument(new Paragraph(new Run(("True".Equals(box.Tag) ? item.DisplaySourceText : item.DisplayTargetText) ?? "")));
            // Highlight, search and focus pairs are painted in that order, so where ranges overlap
            // the later brush wins; the highlight brush falls back to the
            // TranslateView.Highlight.Background resource when the args carry none.
            PaintPairs(box.Document, args.highlightPairs, args.highlightBrush ?? Application.Current.Resources["TranslateView.Highlight.Background"] as Brush);
            PaintPairs(box.Document, args.searchPairs, args.searchBrush);
            PaintPairs(box.Document, args.searchFocusPairs, args.searchFocusBrush);
            _isShowingLine = false;
        }

        /// <summary>
        /// Paints each "start,length" pair of character offsets into the text.
        /// </summary>
        private static void PaintPairs(FlowDocument document, string pairs, Brush brush)
        {
            // Empty pairs or a null brush paint nothing, so a side without search results skips
            // its step. Pairs are split on ';' with empty entries dropped, then each on ','.
            // Example: "0,3;4,3" paints offsets 0 to 3 and 4 to 7 of the line's text.
            if (string.IsNullOrEmpty(pairs) || brush == null)
            {
                return;
            }
            foreach (string pair in pairs.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] startLength = pair.Split(',');
                int start = int.Parse(startLength[0]);
                new TextRange(PositionAt(document, start), PositionAt(document, start + int.Parse(startLength[1])))
                    .ApplyPropertyValue(TextElement.BackgroundProperty, brush);
            }
        }

        private static TextPointer PositionAt(FlowDocument document, int offset)
        {
            // Turns a character offset in the text into a TextPointer by walking text runs and
            // subtracting each run's length, so element boundaries are not counted. Painting can
            // split the single run into several, which is why the walk is needed. Example: after
            // "1,2" is painted on "abcdef" the runs are "a", "bc" and "def"; offset 4 becomes 3
            // after "a", 1 after "bc", and lands before "e". An offset equal to a run's length
            // stays at that run's end; one beyond the text gives ContentEnd.
            for (TextPointer pointer = document.ContentStart; pointer != null; pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    int length = pointer.GetTextRunLength(LogicalDirection.Forward);
                    if (offset <= length)
                    {
                        return pointer.GetPositionAtOffset(offset);
                    }
                    offset -= length;
                }
            }
            return document.ContentEnd;
        }

        /// <summary>
        /// An edit of a line's box reaches the line's display text, which StoreFile writes.
        /// </summary>
        private void LineText_TextChanged(object sender, TextChangedEventArgs e)
        {
            RichTextBox box = (RichTextBox)sender;
            // Changes made while _isShowingLine is set come from OnLineTextArgsChanged itself and
            // are skipped, as are boxes whose DataContext is not a line item.
            if (_isShowingLine || !(box.DataContext is ZDEL_MeetingHistoryContentItem item))
            {
                return;
            }
            string text = new TextRange(box.Document.ContentStart, box.Document.ContentEnd).Text;
            // The text of a range over the whole document ends in the paragraph's "\r\n"; it is
            // dropped so an unedited line keeps exactly the text it was shown with.
            text = text.EndsWith("\r\n") ? text.Substring(0, text.Length - 2) : text;
            // Tag "True" writes the source side and anything else the target side, matching the
            // choice made when the document is built.
            if ("True".Equals(box.Tag))
            {
                item.DisplaySourceText = text;
            }
            else
            {
                item.DisplayTargetText = text;
            }
        }

        private void LineText_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // A context menu opening and a left-button release both report the line, the first
            // with isContextMenu true and the second with false.
            RaiseLineEvent((RichTextBox)sender, true);
        }

        private void LineText_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RaiseLineEvent((RichTextBox)sender, false);
        }

        /// <summary>
        /// The line of the box offers its highlight commands for the box's selection.
        /// </summary>
        private static void RaiseLineEvent(RichTextBox box, bool isContextMenu)
        {
            // The box and the line's ItemIndex are passed as a two-element array to the view
            // model's static RaiseLineEvent, along with the source-side flag from Tag; a box
            // without a line item raises nothing.
            if (box.DataContext is ZDEL_MeetingHistoryContentItem item)
            {
                HistoryEditViewModel.RaiseLineEvent(new object[] { box, item.ItemIndex }, "True".Equals(box.Tag), isContextMenu);
            }
        }

        /// <summary>
        /// Callback for the Sepeed Button of the Playback view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpeedBtn_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the speed popup; AudioPlayerSpeedControl_SpeedChangeEvent also closes it
            // once a speed is chosen.
            if (AudioSpeedPopup.IsOpen)
            {
                AudioSpeedPopup.IsOpen = false;
            }
            else
            {
                AudioSpeedPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Callback for the control losts focus of the playback speed control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpeedRadioControl_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Callback for the Export Button of the Playback view
        /// 1)Received the Export callback, store the document content, then pop up the Export ButtonDialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // The document content is stored with StoreFile(true) before the export dialog opens,
            // and the dialog gets the record from TranslatePalyBackViewModelInstance, the same
            // property _viewModel was read from in the constructor.
            _viewModel.StoreFile(true);
            if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                var args = new ChangeViewEventArgs
                {
                    Data = ViewModelManager.Instance.TranslatePalyBackViewModelInstance.currentHistory,
                    ToView = ViewType.ExportButtonDialog,
                    MessageDialogType = Dialog_Type.NormalDialog,
                    Owner = ViewType.MainView,
                    YesBtn_Text = StringResources.Dialog_Yes,
                    NoBtn_Text = StringResources.Dialog_No
                };
                ViewModelManager.Instance.ShowMessageDialogEvent(args);
            }
        }
        /// <summary>
        /// Callback for the Refresh Button of the Playback view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Callback for playback fast forward control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to RecordAudioPlayer's own handler with null sender and args, so
            // PlayerControl is not moved.
            RecordAudioPlayer.ForwardBtn_Click(null, null);
        }
        /// <summary>
        /// Callback for the playback rapid advancement control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FastBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same forwarding as ForwardBtn_Click, to RecordAudioPlayer's fast handler.
            RecordAudioPlayer.FastBtn_Click(null, null);
        }


        /// <summary>
        /// Tracks whether RecordAudioPlayer is playing as far as this page knows; the click handler
        /// flips it together with the icon, and the started and ended handlers set it from player
        /// events so the next click picks the right action.
        /// </summary>
        bool _isPlaying = false;
        private void BtnPlayPause_Click(object sender, RoutedEventArgs e)
        {
            // Playing pauses and shows the start icon; otherwise playback starts and the pause
            // icon shows.
            if (_isPlaying)
            {
                BtnPlayPause.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_Start.png"));
                RecordAudioPlayer.SwitchPauseStatus();
                _isPlaying = false;
            }
            else
            {
                BtnPlayPause.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_Pause.png"));
                RecordAudioPlayer.SwitchPlayStatus();
                _isPlaying = true;
            }
        }
        private void PlayerControl_AudioPlayStarted(object sender, EventArgs e)
        {
            BtnPlayPause.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_Pause.png"));
            _isPlaying = true;
        }

        private void PlayerControl_AudioPlayEnded(object sender, EventArgs e)
        {
            BtnPlayPause.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_Start.png"));
            _isPlaying = false;
        }

        /// <summary>
        ///Buy now button callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //Collapse pop-up window
            TranscribeHover_TranscribeEvent(PlayBackView.Purchase);
        }

        private IEnumerable<TextRange> GetAllWordRanges(FlowDocument document, string keyword)
        {
            // Walks every text run and yields a range for each match of keyword, which is used as
            // a regular expression pattern rather than literal text; offsets are taken within one
            // run, so a match never spans two runs. Ranges are produced lazily as the caller
            // enumerates.
            var oldString = keyword;
            TextPointer pointer = document.ContentStart;
            while (pointer != null)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    var matches = Regex.Matches(pointer.GetTextInRun(LogicalDirection.Forward), oldString);
                    foreach (Match match in matches)
                    {
                        int startIndex = match.Index;
                        int length = match.Length;
                        TextPointer start = pointer.GetPositionAtOffset(startIndex);
                        TextPointer end = start.GetPositionAtOffset(length);
                        yield return new TextRange(start, end);
                    }
                }
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
            }

        }
        private void Search(RichTextBox rtb, string keyword)
        {
            // Paints the TranslateView.Search.Background brush on each range from GetAllWordRanges
            // whose text equals keyword exactly, so a pattern match that differs from the literal
            // keyword stays unpainted.
            SolidColorBrush yellowBrush = Application.Current.Resources["TranslateView.Search.Background"] as SolidColorBrush;

            foreach (TextRange word in GetAllWordRanges(rtb.Document, keyword))
            {
                if (word.Text == keyword)
                {
                    word.ApplyPropertyValue(TextElement.BackgroundProperty, yellowBrush);
                }

            }
        }

        private void CopyArgs(ZDEL_MeetingHistoryContentItem.DisplayTextArgs toArgs, ZDEL_MeetingHistoryContentItem.DisplayTextArgs sourceArgs)
        {
            // Copies all seven fields, brushes and pair strings by reference, so a new args object
            // starts equal to the old one and only fields set afterwards differ.
            toArgs.isSource = sourceArgs.isSource;
            toArgs.highlightPairs = sourceArgs.highlightPairs;
            toArgs.highlightBrush = sourceArgs.highlightBrush;
            toArgs.searchPairs = sourceArgs.searchPairs;
            toArgs.searchBrush = sourceArgs.searchBrush;
            toArgs.searchFocusPairs = sourceArgs.searchFocusPairs;
            toArgs.searchFocusBrush = sourceArgs.searchFocusBrush;
        }

        /// <summary>
        /// Add search highlight annotation to eitherside of one item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="keyword"></param>
        /// <param name="isSource"></param>
        /// <returns></returns>
        private int _MarkSearchHighlight(ZDEL_MeetingHistoryContentItem item, string keyword, bool isSource)
        {
            // Counts case-insensitive literal matches of keyword in one side's display text and
            // stores them as "start,length" pairs in a new args object built from that side's
            // current args, with search and focus pairs cleared first. Example: "Abc abc" with
            // keyword "abc" gives "0,3;4,3" and returns 2. With no match the side still gets new
            // args with empty pairs and a transparent brush; an empty display text leaves the
            // side's args as they were and returns 0.
            int numFind = 0;
            ZDEL_MeetingHistoryContentItem.DisplayTextArgs newArgs = new ZDEL_MeetingHistoryContentItem.DisplayTextArgs();
            SolidColorBrush yellowBrush = Application.Current.Resources["TranslateView.Search.Background"] as SolidColorBrush;
            SolidColorBrush transparentBrush = Brushes.Transparent;

            string displayText = isSource ? item.DisplaySourceText : item.DisplayTargetText;
            if (!string.IsNullOrEmpty(displayText))
            {
                CopyArgs(newArgs, (isSource ? item.DisplaySourceTextArgs : item.DisplayTargetTextArgs));
                newArgs.searchPairs = "";
                newArgs.searchFocusPairs = "";
                var matches = Regex.Matches(displayText, Regex.Escape(keyword), RegexOptions.IgnoreCase);
                foreach (Match match in matches)
                {
                    int startIndex = match.Index;
                    int length = match.Length;
                    newArgs.searchPairs += startIndex.ToString() + "," + length.ToString() + ";";
                    ++numFind;
                }
                // A fresh object is assigned rather than the old one being edited, so a
                // LineTextArgs bound to these args receives a different value and
                // OnLineTextArgsChanged repaints the line.
                if (!string.IsNullOrEmpty(newArgs.searchPairs))
                {
                    newArgs.searchPairs = newArgs.searchPairs.TrimEnd(';');
                    newArgs.searchBrush = yellowBrush;
                    if (isSource)
                    {
                        item.DisplaySourceTextArgs = newArgs;
                    }
                    else
                    {
                        item.DisplayTargetTextArgs = newArgs;
                    }
                }
                else
                {
                    newArgs.searchPairs = "";
                    newArgs.searchBrush = transparentBrush;
                    if (isSource)
                    {
                        item.DisplaySourceTextArgs = newArgs;
                    }
                    else
                    {
                        item.DisplayTargetTextArgs = newArgs;
                    }
                }
            }
            return numFind;
        }

        /// <summary>
        /// Add search highlight annotation to eitherside
        /// </summary>
        /// <param name="item"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        private Tuple<int, int> MarkSearchHighlight(ZDEL_MeetingHistoryContentItem item, string keyword)
        {
            // A null keyword changes nothing and reports no matches. An empty keyword clears
            // search and focus pairs on both sides, while CopyArgs keeps their highlight pairs and
            // brushes. Otherwise the source side is marked, then the target side, and the tuple
            // holds their counts in that order.
            if (keyword == null)
            {
                return new Tuple<int, int>(0, 0);
            }
            ZDEL_MeetingHistoryContentItem.DisplayTextArgs newSrcArgs = new ZDEL_MeetingHistoryContentItem.DisplayTextArgs();
            ZDEL_MeetingHistoryContentItem.DisplayTextArgs newTgtArgs = new ZDEL_MeetingHistoryContentItem.DisplayTextArgs();

            // Clear mark
            if (keyword == "")
            {
                CopyArgs(newSrcArgs, item.DisplaySourceTextArgs);
                newSrcArgs.searchPairs = "";
                newSrcArgs.searchFocusPairs = "";
                item.DisplaySourceTextArgs = newSrcArgs;

                CopyArgs(newTgtArgs, item.DisplayTargetTextArgs);
                newTgtArgs.searchPairs = "";
                newTgtArgs.searchFocusPairs = "";
                item.DisplayTargetTextArgs = newTgtArgs;
                return new Tuple<int, int>(0, 0);
            }

            int numSrc = _MarkSearchHighlight(item, keyword, true);
            int numTgt = _MarkSearchHighlight(item, keyword, false);

            return new Tuple<int, int>(numSrc, numTgt);
        }

        /// <summary>
        /// Search text change event handling
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchKeyWords_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rebuilds all search state from scratch on each change of the search box:
            // SearchIndexList is emptied, every line's display texts are restored from their
            // _latest copies, and each line is marked again. The box spans one column while it
            // holds text and two when it is empty.
            int totalNum = 0;
            int numItem = 0;  // Current item    
            _viewModel.SearchIndexList.Clear(); // Empty history
            ZDEL_MeetingHistoryContentItem firstItem = null;
            string keyword = (sender as TextBox).Text;

            if (string.IsNullOrEmpty(keyword))
            {
                _viewModel.TipsPanelVis = true;
                Grid.SetColumnSpan(txtSearchKey, 2);
            }
            else
            {
                _viewModel.TipsPanelVis = false;
                Grid.SetColumnSpan(txtSearchKey, 1);
            }

            foreach (var item in _viewModel.TranslateItems)
            {
                item.DisplaySourceText = item.DisplaySourceText_latest;
                item.DisplayTargetText = item.DisplayTargetText_latest;

                // Mark both sides
                Tuple<int, int> numInItem = MarkSearchHighlight(item, keyword);
                ++numItem;

                if (numInItem.Item1 > 0)  // sourece
                {
                    if (firstItem == null)
                    {
                        firstItem = item;   // First item which has search results
                    }
                    // Add to find history and jump when keys video and playback
                    for (int i = 0; i < numInItem.Item1; ++i)
                    {
                        _viewModel.SearchIndexList.Add(new Tuple<bool, int, int>(true, numItem - 1, i + 1));
                    }
                    totalNum += numInItem.Item1;
                }

                if (numInItem.Item2 > 0)  // target
                {
                    if (firstItem == null)
                    {
                        firstItem = item;
                    }
                    for (int i = 0; i < numInItem.Item2; ++i)
                    {
                        _viewModel.SearchIndexList.Add(new Tuple<bool, int, int>(false, numItem - 1, i + 1));
                    }
                    totalNum += numInItem.Item2;
                }
            }

            // Total number
            _viewModel.TotalSearchNum = totalNum;

            // Current result location
            if (totalNum > 0)
            {
                // With results, the first entry gets the focus mark and CurrentSearchIndex is
                // 1-based, so entry k is read at SearchIndexList[k - 1]; with none, the index is
                // 0, which also makes the up and down buttons return at once.
                _viewModel.CurrentSearchIndex = 1;

                // Mark first one
                var item = _viewModel.TranslateItems[_viewModel.SearchIndexList[_viewModel.CurrentSearchIndex - 1].Item2];
                bool isSource = _viewModel.SearchIndexList[_viewModel.CurrentSearchIndex - 1].Item1;
                int focusIndex = _viewModel.SearchIndexList[_viewModel.CurrentSearchIndex - 1].Item3;
                MarkSearchFocus(item, isSource, focusIndex, _viewModel.SearchText);
            }
            else
            {
                _viewModel.CurrentSearchIndex = 0;
            }

            // not scroll and jump when clear
            if (firstItem != null && !string.IsNullOrEmpty(_viewModel.SearchText))
            {
                // The list scrolls to the first line with a match and PlayerControl moves to that
                // line's start offset; when there is none, or the view model's SearchText is
                // empty, the list goes back to its first line and the player to zero.
                TranslateListBox.ScrollIntoView(firstItem);

                PlayerControl.SwitchToPosition(firstItem.TimeStartOffset);
            }
            else
            {
                if (_viewModel.TranslateItems != null && _viewModel.TranslateItems.Count > 0)
                {
                    TranslateListBox.ScrollIntoView(_viewModel.TranslateItems[0]);
                }
                PlayerControl.SwitchToPosition(new TimeSpan(0));
            }

        }

        /// <summary>
        /// Add focus annotation for highlight word
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isSource"></param>
        /// <param name="focusIndex"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        private void MarkSearchFocus(ZDEL_MeetingHistoryContentItem item, bool isSource, int focusIndex, string keyword)
        {
            // Restores both display texts from their _latest copies, then rebuilds one side's args
            // with only the focusIndex-th case-insensitive match as its focus pair. Example: "abc
            // ABC" with focusIndex 2 gives focus pair "4,3". A negative focusIndex, or one past
            // the last match, leaves the focus pairs empty, which is how the up and down buttons
            // clear an old focus. An empty display text leaves the args unchanged.
            int pos = 0;
            SolidColorBrush yellowBrush = Application.Current.Resources["TranslateView.SearchFocus.Background"] as SolidColorBrush;
            ZDEL_MeetingHistoryContentItem.DisplayTextArgs newArgs = new ZDEL_MeetingHistoryContentItem.DisplayTextArgs();
            item.DisplaySourceText = item.DisplaySourceText_latest;
            item.DisplayTargetText = item.DisplayTargetText_latest;

            string displayText = isSource ? item.DisplaySourceText : item.DisplayTargetText;
            if (!string.IsNullOrEmpty(displayText))
            {
                CopyArgs(newArgs, (isSource ? item.DisplaySourceTextArgs : item.DisplayTargetTextArgs));
                newArgs.searchFocusPairs = "";
                newArgs.searchFocusBrush = yellowBrush;
                if (focusIndex >= 0)
                {
                    var matches = Regex.Matches(displayText, Regex.Escape(keyword), RegexOptions.IgnoreCase);
                    foreach (Match match in matches)
                    {
                        int startIndex = match.Index;
                        int length = match.Length;
                        ++pos;
                        if (pos == focusIndex)
                        {
                            newArgs.searchFocusPairs = startIndex.ToString() + "," + length.ToString();
                        }
                    }
                }
                // Set focus
                if (isSource)
                {
                    item.DisplaySourceTextArgs = newArgs;
                }
                else
                {
                    item.DisplayTargetTextArgs = newArgs;
                }
            }
        }

        /// <summary>
        /// The button callback to search down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            // No one
            if (_viewModel.CurrentSearchIndex > _viewModel.TotalSearchNum || _viewModel.TotalSearchNum <= 1)
            {
                // Nothing moves when there are fewer than two results, since there is no other
                // entry to step to.
                return;
            }

            // Current Location
            ++_viewModel.CurrentSearchIndex;
            // Past the last entry the index wraps to 1. Example: with 3 results, pressing Down on
            // entry 3 gives entry 1.
            if (_viewModel.CurrentSearchIndex > _viewModel.TotalSearchNum)
            {
                _viewModel.CurrentSearchIndex = 1;
            }
            // Get next to jump
            var item = _viewModel.TranslateItems[_viewModel.SearchIndexList[_viewModel.CurrentSearchIndex - 1].Item2];
            var position = item.TimeStartOffset;
            PlayerControl.SwitchToPosition(position);           


            // Mark it
            bool isSource = _viewModel.SearchIndexList[_viewModel.CurrentSearchIndex - 1].Item1;
            int focusIndex = _viewModel.SearchIndexList[_viewModel.CurrentSearchIndex - 1].Item3;
            if (focusIndex == 1)
            {
                // Clear last one 
                int lasIdx = _viewModel.CurrentSearchIndex == 1 ? _viewModel.TotalSearchNum - 1 : _viewModel.CurrentSearchIndex - 2;
                MarkSearchFocus(_viewModel.TranslateItems[_viewModel.SearchIndexList[lasIdx].Item2],
                    _viewModel.SearchIndexList[lasIdx].Item1, -1, _viewModel.SearchText);
            }
            MarkSearchFocus(item, isSource, focusIndex, _viewModel.SearchText);

            // Not loss focus and jump
            this.Dispatcher.BeginInvoke(new Action(() => {
                // ScrollIntoView is queued on the dispatcher and waited for, so the method returns
                // only after the list has scrolled to the line.
                TranslateListBox.ScrollIntoView(item);
            })).Wait();
        }

        /// <summary>
        /// The button callback to search up
        /// </summary> 
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            // No one
            if (_viewModel.CurrentSearchIndex <= 0 || _viewModel.TotalSearchNum <= 1)
            {
                // Nothing moves when there is no current result or only one.
                return;
            }
            // Current position
            --_viewModel.CurrentSearchIndex;
            if (_viewModel.CurrentSearchIndex == 0)
            {
                // Below the first entry the index wraps to the last one.
                _viewModel.CurrentSearchIndex = _viewModel.TotalSearchNum;
            }
            // Get next to jump
            var item = _viewModel.TranslateItems[_viewModel.SearchIndexList[_viewModel.CurrentSearchIndex - 1].Item2];
            var position = item.TimeStartOffset;
            PlayerControl.SwitchToPosition(position);

            // Mark it
            bool isSource = _viewModel.SearchIndexList[_viewModel.CurrentSearchIndex - 1].Item1;
            int focusIndex = _viewModel.SearchIndexList[_viewModel.CurrentSearchIndex - 1].Item3;
            int lasIdx = _viewModel.CurrentSearchIndex == _viewModel.TotalSearchNum ? 0 : _viewModel.CurrentSearchIndex;
            if (_viewModel.SearchIndexList[lasIdx].Item3 == 1)
            {
                // Clear last one
                MarkSearchFocus(_viewModel.TranslateItems[_viewModel.SearchIndexList[lasIdx].Item2],
                    _viewModel.SearchIndexList[lasIdx].Item1, -1, _viewModel.SearchText);
            }
            MarkSearchFocus(item, isSource, focusIndex, _viewModel.SearchText);

            // Not loss focus, not flush and jump
            this.Dispatcher.BeginInvoke(new Action(() => {
                // Same queued and awaited scroll as in DownButton_Click.
                TranslateListBox.ScrollIntoView(item);
            })).Wait();
        }

        /// <summary>
        /// The button callback to clear search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void ClearSearch_Click(object sender, RoutedEventArgs e)
        {
            // Widens the search box back to two columns, resets the search text through the view
            // model and returns PlayerControl to the start; the list is not scrolled here.
            Grid.SetColumnSpan(txtSearchKey, 2);
            _viewModel.ResetSearchText();
            PlayerControl.SwitchToPosition(new TimeSpan(0));
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // An empty selection is forced to the first entry. The selected name from
                // TransResultLanguagesList is looked up among the supported source languages by
                // Name, and each language with that name reloads the record with its ID; a name
                // with no match reloads nothing.
                if (comboBox.SelectedIndex < 0)
                {
                    comboBox.SelectedIndex = 0;
                }
                foreach (var item in ViewModelManager.Instance.TranslateViewModelInstance.ConfigInstance.SupportedSourceLanguages)
                {
                    if (item.Name == _viewModel.TransResultLanguagesList[comboBox.SelectedIndex])
                    {
                        LoadHistory(_viewModel.currentHistory,item.ID);
                    }
                }
            }
        }

      
        private void txtSearchKey_GotFocus(object sender, RoutedEventArgs e)
        {
            // The box narrows to one column on focus, and losing focus leaves it that way until
            // the keyword is emptied, the search is cleared or a record is loaded.
            Grid.SetColumnSpan(txtSearchKey, 1);
        }

        private void txtSearchKey_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
