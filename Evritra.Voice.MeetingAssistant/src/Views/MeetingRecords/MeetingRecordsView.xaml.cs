/*
 * Code-behind for the meeting records page: it shows the history tree held by the shared
 * RecordsViewModel, reloads it when the filter or sort combo box changes, and asks for
 * confirmation through ViewModelManager.ShowMessageDialogEvent before migrating, exporting,
 * creating folders or deleting. A search panel switches between a short default box and a taller
 * result list; typing, type buttons, Backspace and the clear button move it between these two
 * states, and the current type lives in searchType. Opening a search result or double-clicking a
 * record in the tree both lead to GotoPlaybackView. IsChangedBySwitch lets LoadRecords reset the
 * combo boxes without starting a second load.
 */
namespace Evritra.Voice.MeetingAssistant.Views.MeetingRecords
{
    using Evritra.Voice.Common;
    using Evritra.Voice.Common.LUDP;
    using Evritra.Voice.Localization.PresenterDisplay;
    using Evritra.Voice.MeetingAssistant.Controls;
    using Evritra.Voice.VoiceViewModel;
    using Evritra.Voice.VoiceViewModel.Model;
    using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
    using Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// MeetingRecordsView.xaml 的交互逻辑
    /// </summary>
    public partial class MeetingRecordsView : UserControl
    {
        private static readonly string ClassName = "MeetingRecordsView";

        private RecordsViewModel _viewModel { get; set; }
        /// <summary>
        /// True only while LoadRecords resets the combo boxes, so FilterSortChanged ignores those
        /// changes and the list is loaded once.
        /// </summary>
        private bool IsChangedBySwitch = false;
        /// <summary>
        /// FilterComboBox.SelectedIndex indexes this array directly, so its items must keep this
        /// order; e.g. index 2 gives TRANSCRIPTION.
        /// </summary>
        private readonly MeetingType[] FilterSelected = new MeetingType[4] { MeetingType.ALL, MeetingType.RECORD, MeetingType.TRANSCRIPTION, MeetingType.TRANSLATION };
        /// <summary>
        /// Indexed by SortComboBox.SelectedIndex in the same way; index 0 is OPERATIONTIME, the
        /// default LoadRecords uses.
        /// </summary>
        private readonly SortBy[] SortSelected = new SortBy[2] { SortBy.OPERATIONTIME, SortBy.CREATETIME };

        /// <summary>
        /// Number of coupon clicks in a row, each coming less than one second after the one before.
        /// </summary>
        private int CouponClickCount = 0;
        private DateTime CouponClickLast = DateTime.MinValue;
        /// <summary>
        /// True while the result list is shown instead of the default search box;
        /// SearchBoxTextChanged uses it to tell the two states apart.
        /// </summary>
        private bool IsSearchListShow = false;
        /// <summary>
        /// Type the search is limited to; ALL unless a type button set it in ShowSearchListWindow.
        /// </summary>
        private MeetingType searchType = MeetingType.ALL;

        /// <inheritdoc/>
        public MeetingRecordsView()
        {
            InitializeComponent();

            // The property is still null at this point, so the view always binds to the
            // RecordsViewModelInstance held by ViewModelManager.
            if (null == _viewModel)
            {
                this._viewModel = ViewModelManager.Instance.RecordsViewModelInstance;
            }

            this.DataContext = _viewModel;
        }

        /// <summary>
        /// Load History Records
        /// </summary>
        public void LoadRecords(bool auto)
        {
            LudpWapper.Instance.RecordsEnter();

            if (FilterComboBox != null && SortComboBox != null)
            {
                // Setting SelectedIndex raises FilterSortChanged; the flag makes it return, so the
                // reset does not load the list here.
                IsChangedBySwitch = true;
                FilterComboBox.SelectedIndex = 0;
                SortComboBox.SelectedIndex = 0;
                IsChangedBySwitch = false;
            }

            // Only a non-automatic load asks about anonymous meetings; ShowIfMigrateDialog loads
            // the list itself, so the return keeps it from loading twice.
            if (!auto && HistoryManager.Instance.ExistAnonymousMeeting())
            {
                ShowIfMigrateDialog();
                return;
            }

            // ALL and OPERATIONTIME match index 0 of both arrays, so the list agrees with the
            // combo boxes just reset.
            _viewModel.LoadHistoryList(MeetingType.ALL, SortBy.OPERATIONTIME);
        }

        /// <summary>
        /// Filter Sort Changed.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void FilterSortChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Instance.Info(ClassName, "FilterSortChanged", "Start");
            // RemovedItems is empty when a combo box gets its first selection with nothing
            // selected before, so that first selection does not start a load.
            if (FilterComboBox == null || SortComboBox == null || _viewModel == null || e.RemovedItems.Count == 0 || IsChangedBySwitch)
            {
                return;
            }

            // Both combo boxes are read on each change, so changing either one reloads with the
            // current filter and sort together.
            _viewModel.LoadHistoryList(FilterSelected[FilterComboBox.SelectedIndex], SortSelected[SortComboBox.SelectedIndex]);
        }

        /// <summary>
        /// Search Button Click.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void SearchButtonClick(object sender, RoutedEventArgs e)
        {
            ShowSearchBoxWindow(false);
        }

        /// <summary>
        /// Coupon Button Click.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void CouponButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Instance.Info(ClassName, "CouponButtonClick", "Start");

            // A gap of more than one second starts a new series; that click then counts as 1.
            if (DateTime.Now - CouponClickLast > TimeSpan.FromSeconds(1))
            {
                CouponClickCount = 0;
            }

            CouponClickLast = DateTime.Now;
            CouponClickCount++;

            // The tenth quick click opens the activation code dialog; the count is not reset
            // afterwards, so an eleventh quick click opens it again.
            if (10 <= CouponClickCount && ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                ChangeViewEventArgs args = new ChangeViewEventArgs();
                args.ToView = ViewType.ACTIVATION_INPUT_DIALOG;
                args.Title = StringResources.Setting_ActivationCode;
                args.MainMessage = StringResources.Setting_ActivationCode_PlaceHolder;
                args.MessageDialogType = Dialog_Type.ONLY_ONE_BUTTON;
                args.Owner = ViewType.MEETING_RECORDS;
                args.YesBtn_Text = StringResources.Dialog_Yes;
                args.NoBtn_Text = StringResources.Dialog_No;
                ViewModelManager.Instance.ShowMessageDialogEvent(args);
            }
        }

        private void ShowIfMigrateDialog()
        {
            Logger.Instance.Info(ClassName, "ShowIfMigrateDialog", "Show");

            // With no dialog handler, nothing is asked and no list is loaded here, and LoadRecords
            // has already returned.
            if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                ChangeViewEventArgs args = new ChangeViewEventArgs();
                args.ToView = ViewType.INFO_DIALOG;
                args.MainMessage = StringResources.Records_MigrateAsk;
                args.SubMessage = null;
                args.Title = StringResources.Dialog_Confirm_Title;
                args.MessageDialogType = Dialog_Type.ONLY_ONE_BUTTON;
                args.Owner = ViewType.MEETING_RECORDS;
                args.YesBtn_Text = StringResources.Records_MigrateOK;
                args.NoBtn_Text = StringResources.Records_MigrateCancel;
                args.Data = true;

                bool? dialogOk = ViewModelManager.Instance.ShowMessageDialogEvent(args);

                // Only an explicit yes merges; no or null (closed) skips the merge, and the list
                // below is loaded either way.
                if (true == dialogOk)
                {
                    Logger.Instance.Info(ClassName, "ShowIfMigrateDialog", "Migrate files");
                    HistoryManager.Instance.MergeAnonymoutMeeting();
                }

                _viewModel.LoadHistoryList(MeetingType.ALL, SortBy.OPERATIONTIME);
            }
        }

        /// <summary>
        /// Create Folder Button Click.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void CreateFolderButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Instance.Info(ClassName, "CreateFolderButtonClick", "Start");

            if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                ChangeViewEventArgs args = new ChangeViewEventArgs();
                args.ToView = ViewType.INPUT_FOLDER_NAME_DIALOG;
                args.Title = StringResources.Records_NewFolder;
                args.MainMessage = StringResources.Records_NewFolder;
                args.MessageDialogType = Dialog_Type.ONLY_ONE_BUTTON;
                args.Owner = ViewType.MEETING_RECORDS;
                args.YesBtn_Text = StringResources.Dialog_Yes;
                args.NoBtn_Text = StringResources.Dialog_No;
                ViewModelManager.Instance.ShowMessageDialogEvent(args);
            }
        }

        /// <summary>
        /// Collapse All Button Click.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void CollapseAllButtonClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CollapseAll();
        }

        /// <summary>
        /// Export Button Click.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void ExportButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Instance.Info(ClassName, "ExportButtonClick", "Start");

            if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                // The dialog text shows the number of checked meetings when the dialog opens, e.g.
                // 3 checked meetings give the format string filled with 3.
                ChangeViewEventArgs args = new ChangeViewEventArgs
                {
                    ToView = ViewType.EXPORT_DIALOG,
                    Title = StringResources.Export_Button,
                    MainMessage = string.Format(StringResources.Records_ExportCount, _viewModel.IteratorGetCheckedMeetingCount()),
                    MessageDialogType = Dialog_Type.ONLY_ONE_BUTTON,
                    Owner = ViewType.MEETING_RECORDS,
                    YesBtn_Text = StringResources.Dialog_Yes,
                    NoBtn_Text = StringResources.Dialog_No
                };
                ViewModelManager.Instance.ShowMessageDialogEvent(args);
            }
        }

        /// <summary>
        /// Delete Button Click.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Instance.Info(ClassName, "DeleteButtonClick", "Start");

            if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                // Any checked folder picks the folder dialog, even when meetings are checked too.
                if (_viewModel.IteratorHasFolderChecked())
                {
                    ChangeViewEventArgs args = new ChangeViewEventArgs();
                    args.ToView = ViewType.DELETE_FOLDER_DIALOG;
                    args.MainMessage = StringResources.Records_MakesureDelete;
                    args.SubMessage = null;
                    args.Title = StringResources.Records_OperationDelete;
                    args.MessageDialogType = Dialog_Type.ONLY_ONE_BUTTON;
                    args.Owner = ViewType.MEETING_RECORDS;

                    bool? dialogOk = ViewModelManager.Instance.ShowMessageDialogEvent(args);

                    if (true == dialogOk)
                    {
                        Logger.Instance.Info(ClassName, "DeleteButtonClick", "Delete files");
                        // In this branch only the list is refreshed on confirmation;
                        // IteratorDeleteFiles is not called here.
                        _viewModel.RefreshHistoryList();
                    }
                }
                else
                {
                    // The count is read before the dialog so the message names how many meetings
                    // will go.
                    int count = _viewModel.IteratorGetCheckedMeetingCount();
                    ChangeViewEventArgs args = new ChangeViewEventArgs();
                    args.ToView = ViewType.INFO_DIALOG;
                    args.MainMessage = string.Format(StringResources.Records_MakeSureDeleteFiles, count);
                    args.SubMessage = null;
                    args.Title = StringResources.Dialog_Confirm_Title;
                    args.MessageDialogType = Dialog_Type.ONLY_ONE_BUTTON;
                    args.Owner = ViewType.MEETING_RECORDS;
                    args.YesBtn_Text = StringResources.DelText;
                    args.NoBtn_Text = StringResources.Cancel;
                    args.Data = false;

                    bool? dialogOk = ViewModelManager.Instance.ShowMessageDialogEvent(args);

                    if (true == dialogOk)
                    {
                        Logger.Instance.Info(ClassName, "DeleteButtonClick", "Delete files");
                        // Files are deleted first and the list is refreshed after, so the
                        // refreshed list no longer shows them.
                        _viewModel.IteratorDeleteFiles(false);
                        _viewModel.RefreshHistoryList();
                    }
                }
            }
        }

        /// <summary>
        /// Goto PlaybackView.
        /// </summary>
        /// <param name="property">the property.</param>
        private void GotoPlaybackView(HistoryProperty property)
        {
            Logger.Instance.Info(ClassName, "GotoPlaybackView", property.Name);
            // RECORD opens as COMMON_RECORD; every other type, such as transcription or
            // translation, opens as CORRECTION.
            ActionType actionType = property.Type == MeetingType.RECORD ? ActionType.COMMON_RECORD : ActionType.CORRECTION;
            ViewModelManager.Instance.TranslatePalyBackViewModelInstance.RecordProcess(property, actionType);
        }

        /// <summary>
        /// Show Search BoxWindow.
        /// </summary>
        /// <param name="isBack">is back.</param>
        private void ShowSearchBoxWindow(bool isBack)
        {
            // isBack false opens the panel from the search button; true only returns an open panel
            // to its default state and leaves its visibility as it is.
            if (false == isBack)
            {
                SearchBackground.Visibility = Visibility.Visible;
            }

            SearchBackground.Height = 196;
            SearchListBox.Visibility = Visibility.Collapsed;
            SearchTypeBox.Visibility = Visibility.Hidden;
            // The flag is cleared before the text is emptied, so the TextChanged raised by
            // clearing finds the list hidden and an empty text, and does nothing.
            IsSearchListShow = false;
            SearchBoxText.Focus();
            SearchBoxText.Text = string.Empty;
            SearchBoxDefault.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Close Button Click.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void SearchCloseButtonClick(object sender, RoutedEventArgs e)
        {
            SearchBackground.Visibility = Visibility.Hidden;
        }

        private void SearchBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox; 
            if (IsSearchListShow)
            {
                // Empty text with no type chip returns to the default box; with a type chip shown,
                // empty text still searches that type.
                if (string.IsNullOrEmpty(textBox.Text) && SearchTypeBox.Visibility != Visibility.Visible)
                {
                    ShowSearchBoxWindow(true);
                    return;
                }

                _viewModel.LoadSearchResultList(textBox.Text, searchType);
            }
            else if (!string.IsNullOrEmpty(textBox.Text))
            {
                // The first character typed in the default box opens the list with no type, so the
                // search covers all types.
                ShowSearchListWindow(null, textBox.Text);
            }
        }

        private void TypeButtonClick(object sender, RoutedEventArgs e)
        {
            ImgButton button = sender as ImgButton;
            // The button's content is its shown label; ShowSearchListWindow matches that label
            // against the localized type names.
            ShowSearchListWindow((string)button.Content, string.Empty);
        }

        private void ShowSearchListWindow(string type, string text)
        {
            IsSearchListShow = true;
            // 350 is the tall list layout; ShowSearchBoxWindow sets 196 for the short default
            // layout.
            SearchBackground.Height = 350;
            SearchBoxDefault.Visibility = Visibility.Collapsed;
            SearchListBox.Visibility = Visibility.Visible;
            SearchBoxText.Focus();

            if (string.IsNullOrEmpty(type))
            {
                SearchTypeBox.Visibility = Visibility.Hidden;
                searchType = MeetingType.ALL;
            }
            else
            {
                SearchTypeBox.Visibility = Visibility.Visible;
                SearchTypeText.Text = type;
                // A label that matches none of the three type names leaves searchType as it was.
                if (StringResources.Records_TypeRecord.Equals(type))
                {
                    searchType = MeetingType.RECORD;
                }
                else if (StringResources.Records_TypeTranscription.Equals(type))
                {
                    searchType = MeetingType.TRANSCRIPTION;
                }
                else if (StringResources.Records_TypeTranslation.Equals(type))
                {
                    searchType = MeetingType.TRANSLATION;
                }
            }

            // Runs for both entry points: typed text with type ALL, or a type label with empty
            // text.
            _viewModel.LoadSearchResultList(text, searchType);
        }

        private void SearchListTextKeyDown(object sender, KeyEventArgs e)
        {
            // Backspace in an empty box removes the type chip by going back to the default box, as
            // deleting a tag would.
            if (string.IsNullOrEmpty((sender as TextBox).Text) && SearchTypeBox.Visibility == Visibility.Visible && Key.Back == e.Key)
            {
                ShowSearchBoxWindow(true);
            }
        }

        private void SearchClearButtonClick(object sender, RoutedEventArgs e)
        {
            ShowSearchBoxWindow(true);
        }

        private void SearchResultListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView.SelectedItem != null)
            {
                RecordsHistoryInfo historyInfo = listView.SelectedItem as RecordsHistoryInfo;
                // The selected item is taken to be a RecordsHistoryInfo; its Property decides how
                // playback opens.
                GotoPlaybackView(historyInfo.Property);

                // to cancel selected state
                if (listView.ItemContainerGenerator.ContainerFromItem(listView.SelectedItem) is ListViewItem item)
                {
                    // Clearing the selection lets the same result be chosen again; the
                    // SelectionChanged this raises finds SelectedItem null and does nothing.
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Opens a record of the tree as a search result is opened; a folder is no record to open.
        /// </summary>
        private void TreeItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RecordsHistoryInfo historyInfo = (sender as FrameworkElement).DataContext as RecordsHistoryInfo;
            if (historyInfo.Property.Type != MeetingType.Folder)
            {
                GotoPlaybackView(historyInfo.Property);
            }
        }

        private void RenameMenuClick(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext is the RecordsHistoryInfo of the tree item it belongs
            // to.
            _viewModel.RenameItem(((sender as FrameworkElement).DataContext as RecordsHistoryInfo).Property);
        }

        private void MoveMenuClick(object sender, RoutedEventArgs e)
        {
            _viewModel.MoveItem(((sender as FrameworkElement).DataContext as RecordsHistoryInfo).Property);
        }

        private void TreeViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height changes are not passed on; only a new width reaches the view model.
            if (e.WidthChanged)
            {
                _viewModel.NewWidth(e.NewSize.Width);
            }
        }
    }
}
