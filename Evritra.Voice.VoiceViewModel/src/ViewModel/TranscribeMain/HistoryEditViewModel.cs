/*
 * Drives the page that plays and edits one record. LoadHistoryData fills TranslateItems from the
 * store, either as translation pairs or as the transcription lines of one language, numbers them
 * and asks the view to scroll; selecting a line seeks the audio through PlayPositionEvent.
 * StoreFile writes the edited lines back in the same shape, using the language remembered at load
 * and a text snapshot of the last store to skip unchanged writes. NewLine encodes the speaker side
 * as ItemSpeaker.Id "1" or "2" and SideOf reads it back, so the two must agree.
 */
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords;
using Evritra.Voice.VoiceViewModel.ViewModel.Transcribe;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace Evritra.Voice.VoiceViewModel.ViewModel.TranscribeMain
{
    /// <summary>
    /// Play-back of a meeting record: its audio, its transcription or translation as editable
    /// lines, the search in them, the offline transcription state, and storing the edits.
    /// </summary>
    public class HistoryEditViewModel : VoiceViewModelBase
    {
        private const string ClassName = nameof(HistoryEditViewModel);

        /// <summary>
        /// Raised by the lines' context menus and mouse-ups with object[]{RichTextBox, line index};
        /// the line with that index reacts.
        /// </summary>
        public static event Action<object> EHistoryItemSourceContextMenuOpening;
        public static event Action<object> EHistoryItemTargetContextMenuOpening;
        public static event Action<object> EHistoryItemPreviewSourceMouseLeftButtonUpCommand;
        public static event Action<object> EHistoryItemPreviewTargetMouseLeftButtonUpCommand;

        /// <summary>
        /// Hands a line box's context-menu opening, or its left-button release, to the lines.
        /// </summary>
        public static void RaiseLineEvent(object args, bool isSource, bool isContextMenu)
        {
            // Picks one of four static events from the two flags; for example isContextMenu true
            // and isSource false selects EHistoryItemTargetContextMenuOpening. The events are
            // static, so handlers attached through any instance receive it.
            Action<object> handler = isContextMenu
                ? (isSource ? EHistoryItemSourceContextMenuOpening : EHistoryItemTargetContextMenuOpening)
                : (isSource ? EHistoryItemPreviewSourceMouseLeftButtonUpCommand : EHistoryItemPreviewTargetMouseLeftButtonUpCommand);
            // With no subscribers the call does nothing.
            handler?.Invoke(args);
        }

        public event Action<HistoryProperty> LoadAudioPlayerEvent;
        public event EventHandler<PlayEventArgs> PlayPositionEvent;
        public event Action<bool> ScrollListEvent;
        public event Action<bool> ResetAudioPlayer;
        public event Action<HistoryProperty, ActionType> RecordProcessEvent;

        /// <summary>
        /// The language of the loaded transcription, and the language StoreFile writes it back
        /// under; null for a translation.
        /// </summary>
        private string _language;
        /// <summary>
        /// The line text as last stored; null means nothing has been stored since loading or since
        /// ResetFileStoreFlag.
        /// </summary>
        private string _storedText;
        private PlayBackView _currentView = PlayBackView.Translate;
        private string _title;
        private string _recordName;
        private string _progressTips;
        private int _progressValue;
        private string _searchText = string.Empty;
        private int _totalSearchNum;
        private int _currentSearchIndex;
        private bool _tipsPanelVis = true;
        private bool _isTranscribing;
        private bool _displayFolderNameErrControl;
        private double _horizontalAdjust;
        private IList<string> _recordsLocationList = new List<string>();
        private IList<string> _transResultLanguagesList = new List<string>();
        private ObservableCollection<ZDEL_MeetingHistoryContentItem> _translateItems = new ObservableCollection<ZDEL_MeetingHistoryContentItem>();
        private ZDEL_MeetingHistoryContentItem _selectedItem;
        private string _transcribeBtnText;
        private ImageSource _transcribeImg;
        private TimeSpan _audioDuration;
        private string _audioPath;
        private string _recordLocation;

        /// <summary>
        /// Set by LoadHistoryData and read by StoreFile; StoreFile does nothing while it is null.
        /// </summary>
        public HistoryProperty currentHistory { get; set; }

        public PlayBackView LastView { get; set; }

        public PlayBackView CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }

        public TimeSpan AudioDuration
        {
            get { return _audioDuration; }
            set
            {
                _audioDuration = value;
                OnPropertyChanged("AudioDuration");
            }
        }

        public string AudioPath
        {
            get { return _audioPath; }
            set
            {
                _audioPath = value;
                OnPropertyChanged("AudioPath");
            }
        }

        public bool HasAudioFile { get; set; }

        public bool CanTranscribe { get; set; }

        /// <summary>
        /// Set when the record was renamed or moved, so the records list is reloaded on leaving.
        /// </summary>
        public bool ItemNameChanged { get; set; }

        public bool IsTranscribeFree { get; set; }

        public TimeSpan TranscribeLeftDuration { get; set; }

        public string TranscribeLeftDurationStr { get; set; }

        public List<Tuple<bool, int, int>> SearchIndexList { get; } = new List<Tuple<bool, int, int>>();

        /// <summary>
        /// The languages of live and offline transcription, shared with the transcription view.
        /// </summary>
        public TranscribeLanguageConfig LanguageConfig
        {
            // Null when no transcription view model exists; LoadHistoryData then lists the raw
            // language IDs.
            get { return ViewModelManager.Instance.TranslateViewModelInstance?.ConfigInstance; }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string RecordName
        {
            get { return _recordName; }
            set
            {
                _recordName = value;
                OnPropertyChanged("RecordName");
            }
        }

        public string ProgressTips
        {
            get { return _progressTips; }
            set
            {
                _progressTips = value;
                OnPropertyChanged("ProgressTips");
            }
        }

        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        public int TotalSearchNum
        {
            get { return _totalSearchNum; }
            set
            {
                _totalSearchNum = value;
                OnPropertyChanged("TotalSearchNum");
            }
        }

        public int CurrentSearchIndex
        {
            get { return _currentSearchIndex; }
            set
            {
                _currentSearchIndex = value;
                OnPropertyChanged("CurrentSearchIndex");
            }
        }

        public bool TipsPanelVis
        {
            get { return _tipsPanelVis; }
            set
            {
                _tipsPanelVis = value;
                OnPropertyChanged("TipsPanelVis");
            }
        }

        public bool IsTranscribing
        {
            get { return _isTranscribing; }
            set
            {
                _isTranscribing = value;
                OnPropertyChanged("IsTranscribing");
            }
        }

        public string TranscribeBtnText
        {
            get { return _transcribeBtnText; }
            set
            {
                _transcribeBtnText = value;
                OnPropertyChanged("TranscribeBtnText");
            }
        }

        public ImageSource TranscribeImg
        {
            get { return _transcribeImg; }
            set
            {
                _transcribeImg = value;
                OnPropertyChanged("TranscribeImg");
            }
        }

        public bool DisplayFolderNameErrControl
        {
            get { return _displayFolderNameErrControl; }
            set
            {
                _displayFolderNameErrControl = value;
                OnPropertyChanged("DisplayFolderNameErrControl");
            }
        }

        public double HorizontalAdjust
        {
            get { return _horizontalAdjust; }
            set
            {
                _horizontalAdjust = value;
                OnPropertyChanged("HorizontalAdjust");
            }
        }

        public IList<string> RecordsLocationList
        {
            get { return _recordsLocationList; }
            set
            {
                _recordsLocationList = value;
                OnPropertyChanged("RecordsLocationList");
            }
        }

        /// <summary>
        /// The entry of RecordsLocationList that holds the record: its folder, or the first entry.
        /// </summary>
        public string RecordLocation
        {
            get { return _recordLocation; }
            set
            {
                _recordLocation = value;
                OnPropertyChanged("RecordLocation");
            }
        }

        /// <summary>
        /// The names of the languages the record has a transcription in (a translation: its two).
        /// </summary>
        public IList<string> TransResultLanguagesList
        {
            get { return _transResultLanguagesList; }
            set
            {
                _transResultLanguagesList = value;
                OnPropertyChanged("TransResultLanguagesList");
            }
        }

        public ObservableCollection<ZDEL_MeetingHistoryContentItem> TranslateItems
        {
            get { return _translateItems; }
            set
            {
                _translateItems = value;
                OnPropertyChanged("TranslateItems");
            }
        }

        public ZDEL_MeetingHistoryContentItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
                // The audio seeks only when the new line has a start offset; clearing the
                // selection just notifies.
                if (value?.TimeStartOffset != null)
                {
                    PlayPositionEvent?.Invoke(this, new PlayEventArgs { PlayPosition = value.TimeStartOffset });
                }
            }
        }

        /// <summary>
        /// Opens a record from the records list: play (records) or correction (texts).
        /// </summary>
        public void RecordProcess(HistoryProperty item, ActionType actionType)
        {
            Logger.Instance.Info(ClassName, "RecordProcess", item?.Name + ": " + actionType);
            RecordProcessEvent?.Invoke(item, actionType);
        }

        /// <summary>
        /// Loads the record's lines: its translation, or its transcription in the language (the
        /// first one stored when none is given).
        /// </summary>
        public void LoadHistoryData(HistoryProperty item, string language)
        {
            currentHistory = item;
            Title = item.Name;
            RecordName = item.Name;
            AudioDuration = item.Duration;
            AudioPath = HistoryManager.Instance.GetRecordingPath(item);
            HasAudioFile = HistoryManager.Instance.ExistAudioFile(item);
            // A null list is treated as empty, so when no language is given FirstOrDefault below
            // yields null.
            string[] languages = HistoryManager.Instance.ExistTranscriptionList(item) ?? new string[0];
            // The old lines are released through ClearRegisteredEvents before TranslateItems is
            // replaced at the end.
            foreach (var old in TranslateItems)
            {
                old.ClearRegisteredEvents();
            }
            var lines = new List<ZDEL_MeetingHistoryContentItem>();
            if (item.Type == MeetingType.Translation)
            {
                // Passed by ref so GetTranslation can set them; they become the two entries of the
                // language list.
                string source = null;
                string target = null;
                foreach (var sentence in HistoryManager.Instance.GetTranslation(item, ref source, ref target))
                {
                    lines.Add(NewLine(sentence.sourceText, sentence.targetText, sentence.start, sentence.end, sentence.side));
                }
                languages = new[] { source, target };
                // A translation is not stored under one transcription language, so no language is
                // kept for StoreFile.
                _language = null;
            }
            else
            {
                // A null or empty argument picks the first stored transcription language, or null
                // when the record has none.
                _language = string.IsNullOrEmpty(language) ? languages.FirstOrDefault() : language;
                foreach (var sentence in HistoryManager.Instance.GetTranscription(item, _language))
                {
                    lines.Add(NewLine(sentence.text, null, sentence.start, sentence.end, sentence.side));
                }
            }
            // Each ID becomes the name of the matching offered source language, and IDs with no
            // match keep the raw ID, e.g. IDs {A, B} with only A offered give {A's name, B}. The
            // translation's target ID is also looked up among the source languages, and a null ID
            // stays null.
            TransResultLanguagesList = languages.Select(id => LanguageConfig?.SupportedSourceLanguages.FirstOrDefault(l => l.ID == id)?.Name ?? id).ToList();
            // ItemIndex equals the line's position in the list.
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i].ItemIndex = i;
            }
            TranslateItems = new ObservableCollection<ZDEL_MeetingHistoryContentItem>(lines);
            ScrollListEvent?.Invoke(false);
        }

        /// <summary>
        /// Stores the edited lines of the record; lines stored already are stored again only when
        /// forced (before an export).
        /// </summary>
        public void StoreFile(bool force)
        {
            // Stops when no record is loaded, when the record is a plain recording with no text,
            // or when no line is marked changed; force does not override any of these.
            if (currentHistory == null || currentHistory.Type == MeetingType.Recording || !TranslateItems.Any(line => line.IsChanged))
            {
                return;
            }
            // Snapshot for comparison: each line's source and target joined by a tab, lines joined
            // by newlines; lines ("a","b") and ("c", null) give "a\tb\nc\t".
            string text = string.Join("\n", TranslateItems.Select(line => line.DisplaySourceText + "\t" + line.DisplayTargetText));
            // Text identical to the last store is skipped unless forced.
            if (text == _storedText && !force)
            {
                return;
            }
            Logger.Instance.Info(ClassName, "StoreFile", currentHistory.Name);
            if (currentHistory.Type == MeetingType.Translation)
            {
                // A translation is rewritten whole from the displayed pairs; a missing start or
                // end offset is stored as zero.
                HistoryManager.Instance.EditTranslation(currentHistory, TranslateItems.Select(line => new TranslationProperty
                {
                    side = SideOf(line),
                    start = line.TimeStartOffset ?? TimeSpan.Zero,
                    end = line.TimeEndOffset ?? TimeSpan.Zero,
                    sourceText = line.DisplaySourceText,
                    targetText = line.DisplayTargetText
                }).ToList());
            }
            else
            {
                // Any other record type is written as a transcription under the language from the
                // last load, using only the source text of each line.
                HistoryManager.Instance.EditTranscription(currentHistory, _language, TranslateItems.Select(line => new TranscriptionProperty
                {
                    side = SideOf(line),
                    start = line.TimeStartOffset ?? TimeSpan.Zero,
                    end = line.TimeEndOffset ?? TimeSpan.Zero,
                    text = line.DisplaySourceText
                }).ToList());
            }
            // Recorded only after the write, so a StoreFile that returns early leaves the previous
            // snapshot in place.
            _storedText = text;
        }

        public void ResetFileStoreFlag()
        {
            // With the snapshot cleared, the next StoreFile writes changed lines even if their
            // text matches the last store.
            _storedText = null;
        }

        public void ResetAudio()
        {
            ResetAudioPlayer?.Invoke(true);
        }

        public void ResetSearchText()
        {
            SearchText = string.Empty;
            SearchIndexList.Clear();
            TotalSearchNum = 0;
            CurrentSearchIndex = 0;
            TipsPanelVis = true;
        }

        public void ResetCreateFolder()
        {
            // GetRecordsLocationList puts the records root first, followed by the folder names.
            RecordsLocationList = RecordsViewModel.GetRecordsLocationList();
        }

        public void UpdateHistoryLocation(HistoryProperty item)
        {
            ResetCreateFolder();
            // A record that is in no folder shows the first entry, the records root; that entry
            // always exists because the list is built with the root first.
            RecordLocation = HistoryManager.Instance.GetFolder(item)?.Name ?? RecordsLocationList[0];
        }

        private static ZDEL_MeetingHistoryContentItem NewLine(string source, string target, TimeSpan start, TimeSpan end, SpeechSide side)
        {
            // Both the display texts and their _latest copies start from the stored text; a
            // transcription line has a null target.
            return new ZDEL_MeetingHistoryContentItem(source, target)
            {
                TimeStartOffset = start,
                TimeEndOffset = end,
                DisplaySourceText_latest = source,
                DisplayTargetText_latest = target,
                DisplaySourceTextArgs = new ZDEL_MeetingHistoryContentItem.DisplayTextArgs { isSource = true },
                DisplayTargetTextArgs = new ZDEL_MeetingHistoryContentItem.DisplayTextArgs(),
                ItemSpeaker = new Speaker { Id = side == SpeechSide.Local ? "1" : "2", Name = side.ToString() }
            };
        }

        private static SpeechSide SideOf(ZDEL_MeetingHistoryContentItem line)
        {
            // Only Id "1" gives Local; "2", any other Id or a null speaker gives Remote, so any
            // side other than Local written by NewLine comes back as Remote.
            return line.ItemSpeaker?.Id == "1" ? SpeechSide.Local : SpeechSide.Remote;
        }
    }
}
