using Evritra.Voice.Common;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords
{
    /// <summary>
    /// The meeting records page: the records tree from the records store, filtered and sorted, the
    /// search by name, deleting and exporting the checked records, and renaming and moving one.
    /// </summary>
    public class RecordsViewModel : ViewModelBase
    {
        private const string ClassName = nameof(RecordsViewModel);

        private MeetingType _filter = MeetingType.ALL;
        private SortBy _sort = SortBy.OPERATIONTIME;
        private ObservableCollection<RecordsHistoryInfo> _historyList = new ObservableCollection<RecordsHistoryInfo>();
        private ObservableCollection<RecordsHistoryInfo> _searchResultList = new ObservableCollection<RecordsHistoryInfo>();
        private double _treeViewWidth;

        /// <summary>
        /// The list is loaded again whenever the store reloads (after a cloud sync or an offline
        /// transcription).
        /// </summary>
        public RecordsViewModel()
        {
            HistoryManager.Instance.EHistoryReloadHander += RefreshHistoryList;
        }

        public ObservableCollection<RecordsHistoryInfo> HistoryList
        {
            get { return _historyList; }
            set
            {
                _historyList = value;
                OnPropertyChanged("HistoryList");
            }
        }

        public ObservableCollection<RecordsHistoryInfo> SearchResultList
        {
            get { return _searchResultList; }
            set
            {
                _searchResultList = value;
                OnPropertyChanged("SearchResultList");
            }
        }

        public string TitleRowHeight { get; } = "44";

        public string TreeViewRowHeight { get; } = "*";

        public string FunctionButtonRowHeight { get; } = "48";

        public double TreeViewWidth
        {
            get { return _treeViewWidth; }
            set
            {
                _treeViewWidth = value;
                OnPropertyChanged("TreeViewWidth");
            }
        }

        /// <summary>
        /// The records root, then the name of each folder, as a record's location choices.
        /// </summary>
        public static IList<string> GetRecordsLocationList()
        {
            var list = new List<string> { MeetingAssistantSetting.Instance.ReadSetting(MeetingAssistantSetting.SettingItem.RecordDir) };
            list.AddRange(HistoryManager.Instance.GetHistory(MeetingType.Folder).Select(f => f.Name));
            return list;
        }

        public void LoadHistoryList(MeetingType filter, SortBy sort)
        {
            Logger.Instance.Info(ClassName, "LoadHistoryList", string.Format("filter={0}, sort={1}", filter, sort));
            _filter = filter;
            _sort = sort;
            HistoryList = new ObservableCollection<RecordsHistoryInfo>(HistoryManager.Instance.GetHistory(filter, sort).Select(p => new RecordsHistoryInfo(p)));
        }

        public void RefreshHistoryList()
        {
            LoadHistoryList(_filter, _sort);
        }

        public void CollapseAll()
        {
            foreach (var info in HistoryList)
            {
                info.IsExpanded = false;
            }
        }

        /// <summary>
        /// The records, in folders or not, whose name holds the text, of the given type (ALL: any).
        /// </summary>
        public void LoadSearchResultList(string text, MeetingType type)
        {
            var found = HistoryManager.Instance.GetHistory()
                .SelectMany(p => p.Type == MeetingType.Folder ? (IEnumerable<HistoryProperty>)p.SubItems ?? new List<HistoryProperty>() : new[] { p })
                .Where(p => (type == MeetingType.ALL || p.Type == type)
                    && (string.IsNullOrEmpty(text) || p.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
            SearchResultList = new ObservableCollection<RecordsHistoryInfo>(found.Select(p => new RecordsHistoryInfo(p)));
        }

        public int IteratorGetCheckedMeetingCount()
        {
            return CheckedMeetings().Count();
        }

        public bool IteratorHasFolderChecked()
        {
            return HistoryList.Any(info => info.IsChecked && info.Property.Type == MeetingType.Folder);
        }

        /// <summary>
        /// Deletes the checked records; with withFolders also the checked folders.
        /// </summary>
        public void IteratorDeleteFiles(bool withFolders)
        {
            foreach (var meeting in CheckedMeetings().ToList())
            {
                HistoryErrorCode code = HistoryManager.Instance.MeetingDelete(meeting);
                Logger.Instance.Info(ClassName, "IteratorDeleteFiles", meeting.Name + ": " + code);
            }
            if (withFolders)
            {
                foreach (var folder in HistoryList.Where(info => info.IsChecked && info.Property.Type == MeetingType.Folder).ToList())
                {
                    HistoryManager.Instance.FolderDelete(folder.Property);
                }
            }
        }

        /// <summary>
        /// Exports the audio and text of each checked record into the folder.
        /// </summary>
        public void IteratorExportFiles(string folder)
        {
            foreach (var meeting in CheckedMeetings())
            {
                HistoryErrorCode code = HistoryManager.Instance.ExportFile(folder, meeting);
                Logger.Instance.Info(ClassName, "IteratorExportFiles", meeting.Name + ": " + code);
            }
        }

        /// <summary>
        /// Opens the rename dialog on a record or folder, which renames it in the store; the list is
        /// reloaded once it is renamed.
        /// </summary>
        public void RenameItem(HistoryProperty item)
        {
            bool? renamed = ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs
            {
                ToView = ViewType.FileRenameDialog,
                Title = StringResources.Records_OperationRename,
                MainMessage = item.Name,
                Owner = ViewType.MEETING_RECORDS,
                Data = item
            });
            if (renamed == true)
            {
                RefreshHistoryList();
            }
        }

        /// <summary>
        /// Opens the move dialog on a record, which moves it into the chosen folder and reloads the
        /// list.
        /// </summary>
        public void MoveItem(HistoryProperty item)
        {
            ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs
            {
                ToView = ViewType.MoveToDialog,
                Title = StringResources.Records_OperationMove,
                Owner = ViewType.MEETING_RECORDS,
                Data = item
            });
        }

        public void NewWidth(double width)
        {
            TreeViewWidth = width;
        }

        private IEnumerable<HistoryProperty> CheckedMeetings()
        {
            return HistoryList.SelectMany(info => info.Property.Type == MeetingType.Folder ? (IEnumerable<RecordsHistoryInfo>)info.Children : new[] { info })
                .Where(info => info.IsChecked)
                .Select(info => info.Property);
        }
    }
}
