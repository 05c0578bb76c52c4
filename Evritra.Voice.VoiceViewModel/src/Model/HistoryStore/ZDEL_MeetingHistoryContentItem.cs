/*
 * Holds one sentence of meeting history, with its source and translated text, timing, languages,
 * speaker and tag, and lets the user highlight parts of that text in a RichTextBox. Static
 * HistoryEditViewModel events send every item a payload of {RichTextBox, list index}. Each item
 * acts only when the index matches its own ItemIndex, caches that box, and compares the selection
 * with its stored highlight indices to set the context-menu state strings. The highlight commands
 * paint the selection, update per-character index lists and publish them as "start,length;" pairs
 * through a fresh DisplayTextArgs. GetObjectData and the SerializationInfo constructor save and
 * load the item by named keys, and any key may be absent.
 */
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.ViewModel.TranscribeMain;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Point = System.Windows.Point;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
    /// <summary>
    /// Raises PropertyChanged for every settable property. It implements ISerializable, so only the
    /// keys written in GetObjectData are stored, and the SerializationInfo constructor reads them
    /// back.
    /// </summary>
    [Serializable]
    public class ZDEL_MeetingHistoryContentItem : INotifyPropertyChanged, ISerializable
    {
        private const string ClassName = "ZDEL_MeetingHistoryContentItem";

        /// <summary>
        /// Starts as Transcribe. The deserializing constructor falls back to Transcribe when the
        /// saved data has no "ContentType" key.
        /// </summary>
        public MeetingContentItemType ContentType = MeetingContentItemType.Transcribe;

        /// <summary>
        /// Null means no offset is known. GetObjectData skips null offsets, and the loader then
        /// leaves them null.
        /// </summary>
        public TimeSpan? TimeStartOffset { get; set; }
        public TimeSpan? TimeEndOffset;
        public string SourceText;
        public string TargetText;
        public string SentenceId;

        #region Multi-delect

        #region Setter/Getter
        /// <summary>
        /// Holds "Zero", "One" or "Two" as set by UpdateContextMenuBindings, according to how many
        /// highlight menu entries apply to the current selection.
        /// </summary>
        [NonSerialized]
        private string contextMenuItemNum;
        public string ContextMenuItemNum
        {
            get { return contextMenuItemNum; }
            set
            {
                contextMenuItemNum = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds "Show", "Hide" or "ShowBoth", set together with MenuItemCancelHighlightVisibility
        /// in UpdateContextMenuBindings.
        /// </summary>
        [NonSerialized]
        private string menuItemHighlightVisibility;
        public string MenuItemHighlightVisibility
        {
            get { return menuItemHighlightVisibility; }
            set
            {
                menuItemHighlightVisibility = value;
                OnPropertyChanged();
            }
        }

        [NonSerialized]
        private string menuItemCancelHighlightVisibility;
        public string MenuItemCancelHighlightVisibility
        {
            get { return menuItemCancelHighlightVisibility; }
            set
            {
                menuItemCancelHighlightVisibility = value;
                OnPropertyChanged();
            }
        }

        [NonSerialized]
        private int itemIndex;   // parse event from History list's index of item.
        public int ItemIndex
        {
            get { return itemIndex; }
            set
            {
                itemIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created on first access by the matching public command properties, so each item keeps
        /// one instance of each command.
        /// </summary>
        private DelegateCommand sourceHighlightCommand;
        private DelegateCommand targetHighlightCommand;
        private DelegateCommand sourceCancelHighlightCommand;
        private DelegateCommand targetCancelHighlightCommand;
        #endregion

        /// <summary>
        /// Leaves every event unsubscribed and the timer without a Tick handler, so this item does
        /// not react to context menu or mouse events.
        /// </summary>
        public ZDEL_MeetingHistoryContentItem()
        {
        }

        /// <summary>
        /// Fills the display text fields directly, which skips the DisplaySourceText and
        /// DisplayTargetText setters, so IsNullDisplayText and the *_latest fields keep their
        /// defaults here.
        /// </summary>
        public ZDEL_MeetingHistoryContentItem(string sourceText, string targetText)
        {
            SourceText = sourceText;
            TargetText = targetText;
            displaySourceText = SourceText;
            displayTargetText = TargetText;
            ContentType = MeetingContentItemType.Transcribe;

            // Each handler is removed before it is added, so repeated subscription leaves one
            // registration per item. The static events hold a reference to every subscribed item
            // until ClearRegisteredEvents removes it.
            HistoryEditViewModel.EHistoryItemSourceContextMenuOpening -= HistoryEditViewModel_EHistoryItemSourceContextMenuOpening;
            HistoryEditViewModel.EHistoryItemSourceContextMenuOpening += HistoryEditViewModel_EHistoryItemSourceContextMenuOpening;

            HistoryEditViewModel.EHistoryItemTargetContextMenuOpening -= HistoryEditViewModel_EHistoryItemTargetContextMenuOpening;
            HistoryEditViewModel.EHistoryItemTargetContextMenuOpening += HistoryEditViewModel_EHistoryItemTargetContextMenuOpening;

            HistoryEditViewModel.EHistoryItemPreviewSourceMouseLeftButtonUpCommand -= HistoryEditViewModel_EHistoryItemPreviewSourceMouseLeftButtonUpCommand;
            HistoryEditViewModel.EHistoryItemPreviewSourceMouseLeftButtonUpCommand += HistoryEditViewModel_EHistoryItemPreviewSourceMouseLeftButtonUpCommand;
            HistoryEditViewModel.EHistoryItemPreviewTargetMouseLeftButtonUpCommand -= HistoryEditViewModel_EHistoryItemPreviewTargetMouseLeftButtonUpCommand;
            HistoryEditViewModel.EHistoryItemPreviewTargetMouseLeftButtonUpCommand += HistoryEditViewModel_EHistoryItemPreviewTargetMouseLeftButtonUpCommand;

            // A 0.2 second delay after a left-button release with a selection before the
            // right-button release is synthesized in MouseLeftBtnUpTimer_Tick.
            MouseLeftBtnUpTimer.Interval = TimeSpan.FromSeconds(0.2);
            MouseLeftBtnUpTimer.Tick -= MouseLeftBtnUpTimer_Tick;
            MouseLeftBtnUpTimer.Tick += MouseLeftBtnUpTimer_Tick;
        }

        /// <summary>
        /// Undoes every subscription made by the two-argument constructor, including the timer
        /// Tick. Call it when an item leaves the history list so that the static events stop
        /// reaching it.
        /// </summary>
        public void ClearRegisteredEvents()
        {
            // Not know why the events are not removed automatically. In this way to clear manually.
            HistoryEditViewModel.EHistoryItemSourceContextMenuOpening -= HistoryEditViewModel_EHistoryItemSourceContextMenuOpening;

            HistoryEditViewModel.EHistoryItemTargetContextMenuOpening -= HistoryEditViewModel_EHistoryItemTargetContextMenuOpening;

            HistoryEditViewModel.EHistoryItemPreviewSourceMouseLeftButtonUpCommand -= HistoryEditViewModel_EHistoryItemPreviewSourceMouseLeftButtonUpCommand;
            HistoryEditViewModel.EHistoryItemPreviewTargetMouseLeftButtonUpCommand -= HistoryEditViewModel_EHistoryItemPreviewTargetMouseLeftButtonUpCommand;

            MouseLeftBtnUpTimer.Tick -= MouseLeftBtnUpTimer_Tick;
        }

        /// <summary>
        /// Used to convert Json to object when load History.json file.
        /// The constructor is required for ISerializable interface inherit.
        /// </summary>
        public ZDEL_MeetingHistoryContentItem(SerializationInfo info, StreamingContext context)
        {
            // Collects every key present so that each value below is read only when its key
            // exists. Data saved without a key keeps the field default, or the fallback given in
            // the matching else branch.
            List<string> names = new List<string>();
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                names.Add(enumerator.Name);
            }

            // get value for property.
            if (names.Contains("ContentType"))
            {
                ContentType = (MeetingContentItemType)info.GetValue("ContentType", typeof(MeetingContentItemType));
            }
            else
            {
                // For backward compatable with old data.
                ContentType = MeetingContentItemType.Transcribe;
            }
            // For backward compatable with old data.
            if (names.Contains("TimeStartOffset"))
            {
                // "TimeStartOffset" wins when both keys exist. "TimeOffset" is read only as a
                // fallback for data that lacks the newer key.
                TimeStartOffset = (TimeSpan)info.GetValue("TimeStartOffset", typeof(TimeSpan));
            }
            else if (names.Contains("TimeOffset"))
            {
                TimeStartOffset = (TimeSpan)info.GetValue("TimeOffset", typeof(TimeSpan));
            }
            if (names.Contains("TimeEndOffset"))
            {
                TimeEndOffset = (TimeSpan)info.GetValue("TimeEndOffset", typeof(TimeSpan));
            }
            if (names.Contains("TimeStamp"))
            {
                TimeStamp = (DateTime)info.GetValue("TimeStamp", typeof(DateTime));
            }
            if (names.Contains("SourceText"))
            {
                // The loaded text becomes both the raw text and the display text, so IsChanged is
                // false right after loading unless _isChanged is set.
                SourceText = (string)info.GetValue("SourceText", typeof(string));
                displaySourceText = SourceText;
            }
            if (names.Contains("TargetText"))
            {
                TargetText = (string)info.GetValue("TargetText", typeof(string));
                displayTargetText = TargetText;
            }
            if (names.Contains("ItemSourceLanguage"))
            {
                ItemSourceLanguage = info.GetValue("ItemSourceLanguage", typeof(LanguagesConfigItem)) as LanguagesConfigItem;
            }
            if (names.Contains("ItemTargetLanguage"))
            {
                ItemTargetLanguage = info.GetValue("ItemTargetLanguage", typeof(LanguagesConfigItem)) as LanguagesConfigItem;
            }
            // Read straight into the field, so no PropertyChanged is raised during
            // deserialization.
            if (names.Contains("_speaker"))
            {

                _speaker = (string)info.GetValue("_speaker", typeof(string));
            }
            if (names.Contains("Tag"))
            {
                Tag = (string)info.GetValue("Tag", typeof(string));
            }
            if (names.Contains("IfHasTag"))
            {
                IfHasTag = (bool)info.GetValue("IfHasTag", typeof(bool));
            }
            if (names.Contains("SentenceId"))
            {
                SentenceId = (string)info.GetValue("SentenceId", typeof(string));
            }
            // An item saved without "ItemSpeaker" gets a new Speaker, so ItemSpeaker is not null
            // after loading.
            if (names.Contains("ItemSpeaker"))
            {
                ItemSpeaker = (Speaker)info.GetValue("ItemSpeaker", typeof(Speaker));
            }
            else
            {
                ItemSpeaker = new Speaker();
            }
        }

        /// <summary>
        /// Used to convert object to Json when save as History.json file.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // ContentType and IfHasTag are always written. Every other key is written only when
            // its value is non-null, which matches the optional reads in the deserializing
            // constructor.
            info.AddValue("ContentType", ContentType, typeof(MeetingContentItemType));
            if (TimeStartOffset != null)
            {
                info.AddValue("TimeStartOffset", TimeStartOffset, typeof(TimeSpan));
            }
            if (TimeEndOffset != null)
            {
                info.AddValue("TimeEndOffset", TimeEndOffset, typeof(TimeSpan));
            }
            if (TimeStamp != null)
            {
                info.AddValue("TimeStamp", TimeStamp, typeof(DateTime));
            }
            // Saves the edited display text under "SourceText", not the original SourceText, so
            // after a reload the edited text becomes the new raw text.
            if (displaySourceText != null)
            {
                info.AddValue("SourceText", displaySourceText, typeof(string));
            }
            if (displayTargetText != null)
            {
                info.AddValue("TargetText", displayTargetText, typeof(string));
            }
            if (this.ItemSourceLanguage != null)
            {
                info.AddValue("ItemSourceLanguage", this.ItemSourceLanguage, typeof(LanguagesConfigItem));
            }
            if (this.ItemTargetLanguage != null)
            {
                info.AddValue("ItemTargetLanguage", this.ItemTargetLanguage, typeof(LanguagesConfigItem));
            }
            if (this._speaker != null)
            {
                // Writes the Speaker property, which returns _speaker, under the field's key
                // "_speaker", the same key the loader reads.
                info.AddValue("_speaker", this.Speaker, typeof(string));
            }
            if (this.Tag != null)
            {
                info.AddValue("Tag", this.Tag, typeof(string));
            }
            info.AddValue("IfHasTag", this.IfHasTag, typeof(bool));
            if (SentenceId != null)
            {
                info.AddValue("SentenceId", this.SentenceId, typeof(string));
            }
            if (this.ItemSpeaker != null)
            {
                info.AddValue("ItemSpeaker", this.ItemSpeaker, typeof(Speaker));
            }
        }


        /// <summary>
        /// The highlight and search pairs plus brushes for the source box. UpdateHighlightData
        /// always assigns a new instance, which raises PropertyChanged with a new reference.
        /// </summary>
        [NonSerialized]
        private DisplayTextArgs displaySourceTextArgs;
        public DisplayTextArgs DisplaySourceTextArgs
        {
            get { return displaySourceTextArgs; }
            set
            {
                displaySourceTextArgs = value;
                OnPropertyChanged();
            }
        }

        [NonSerialized]
        private DisplayTextArgs displayTargetTextArgs;
        public DisplayTextArgs DisplayTargetTextArgs
        {
            get { return displayTargetTextArgs; }
            set
            {
                displayTargetTextArgs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// <para> Determine if the History item is changed </para>
        /// </summary>
        private bool _isChanged = false;
        /// <summary>
        /// <para>To determine if the History item is changed, filled by user or SDK.</para>
        /// </summary>
        public bool IsChanged
        {
            // _isChanged is sticky once set true. Otherwise the item counts as changed when either
            // display text differs from its raw text, for example SourceText "abc" and
            // DisplaySourceText "abd".
            get
            {
                if (_isChanged == true)
                {
                    return _isChanged;
                }
                else
                {
                    return (this.SourceText != this.DisplaySourceText || this.TargetText != this.DisplayTargetText);
                }

            }

            set { _isChanged = value; }
        }

        /// <summary>
        /// Set to the same value as DisplaySourceText on every setter call, but after
        /// PropertyChanged is raised, so handlers of that event still see the previous value here.
        /// </summary>
        [NonSerialized]
        public string DisplaySourceText_latest = null;
        [NonSerialized]
        private string displaySourceText;
        public string DisplaySourceText
        {
            get
            {
                return displaySourceText;
            }
            set
            {
                displaySourceText = value;
                // True only when both display texts are null or empty. Either setter recomputes it
                // from the two backing fields.
                IsNullDisplayText = (string.IsNullOrEmpty(displaySourceText) && string.IsNullOrEmpty(displayTargetText));
                OnPropertyChanged();
                DisplaySourceText_latest = value;
            }
        }

        [NonSerialized]
        public string DisplayTargetText_latest = null;
        [NonSerialized]
        private string displayTargetText;
        public string DisplayTargetText
        {
            get
            {
                return displayTargetText;
            }
            set
            {
                displayTargetText = value;
                IsNullDisplayText = (string.IsNullOrEmpty(displaySourceText) && string.IsNullOrEmpty(displayTargetText));
                OnPropertyChanged();
                DisplayTargetText_latest = value;
            }
        }

        private bool _isNullDisplayText = false;
        public bool IsNullDisplayText
        {
            get { return _isNullDisplayText; }
            set
            {
                _isNullDisplayText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Character indices of highlighted text, kept sorted and free of duplicates by
        /// UpdateHighlightData. GetOverlapStatus compares selections with these lists. They are not
        /// saved by GetObjectData.
        /// </summary>
        [NonSerialized]
        public List<int> SourceHistoryPoints = new List<int>();
        [NonSerialized]
        public List<int> TargetHistoryPoints = new List<int>();

        public string _speaker;
        public string Speaker
        {
            get { return this._speaker; }
            set
            {
                this._speaker = value;
                OnPropertyChanged();
            }
        }

        #region Setter/Getter
        private string _tag;
        public string Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                OnPropertyChanged();
            }
        }

        private bool _ifHasTag;
        public bool IfHasTag
        {
            get { return _ifHasTag; }
            set
            {
                _ifHasTag = value;
                OnPropertyChanged();
            }
        }

        private DateTime? _timeStamp;
        public DateTime? TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                _timeStamp = value;
                OnPropertyChanged();
            }
        }

        private LanguagesConfigItem _itemSourceLanguage;
        public LanguagesConfigItem ItemSourceLanguage
        {
            get { return _itemSourceLanguage; }
            set
            {
                _itemSourceLanguage = value;
                OnPropertyChanged();
            }
        }

        private LanguagesConfigItem _itemTargetLanguage;
        public LanguagesConfigItem ItemTargetLanguage
        {
            get { return _itemTargetLanguage; }
            set
            {
                _itemTargetLanguage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get or Set Speaker Item.
        /// </summary>
        /// <remarks>
        /// Used to point out which speaker said the sentence.
        /// </remarks>
        private Speaker _itemSpeaker;
        public Speaker ItemSpeaker
        {
            get { return _itemSpeaker; }
            set
            {
                _itemSpeaker = value;
                OnPropertyChanged();
            }
        }
        #endregion


        /// <summary>
        /// Mouse Left Button Up event to select command.
        /// </summary>
        private DispatcherTimer MouseLeftBtnUpTimer = new DispatcherTimer();

        /// <summary>
        /// track optimal:Timeout event handle, do select command.
        /// </summary>
        private void MouseLeftBtnUpTimer_Tick(object sender, EventArgs e)
        {
            // Stops first so the tick runs once per left-button release instead of repeating every
            // 0.2 seconds.
            MouseLeftBtnUpTimer.Stop();

            // Builds a right-button MouseUp routed event with CurrentRTB as its source and a
            // current timestamp, so right-button release handlers on that box run as though the
            // user had right-clicked it.
            MouseButtonEventArgs mouseArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Right)
            {
                RoutedEvent = Mouse.MouseUpEvent,
                Source = CurrentRTB
            };
            // Sends the synthetic event through the WPF input pipeline so it is routed like real
            // input.
            InputManager.Current.ProcessInput(mouseArgs);
        }

        /// <summary>
        /// The box from the most recent matching event for this item. OnHighlightCommand and the
        /// timer tick act on it.
        /// </summary>
        private RichTextBox CurrentRTB;
        /// <summary>
        /// Shared by the source and target preview handlers. isSource is not used here, because the
        /// box is cached and the timer started the same way for both.
        /// </summary>
        private void HistoryEditViewModel_EHistoryItemPreviewMouseLeftButtonUpCommand(object obj, bool isSource)
        {
            #region Check if the event is triggered by this RichTextBox.
            if (obj == null)
            { return; }
            // The payload is {RichTextBox, item index}. Every subscribed item receives each
            // broadcast, so the index test keeps all but the matching item out.
            object[] arrayArgs = (object[])obj;
            int eventItemIndex = (int)arrayArgs[1];
            if (eventItemIndex != this.ItemIndex)
            {
                // this is not trigger by currently item.
                return;
            }
            #endregion

            RichTextBox richTextBox = arrayArgs[0] as RichTextBox;
            // A plain click with no selected text ends here and does not start the timer.
            if (richTextBox.Selection.IsEmpty)
            {
                return;
            }
            // cache the RTB control for use.
            CurrentRTB = richTextBox;

            // Render as optimal method.
            MouseLeftBtnUpTimer.Stop();
            // Stopping before starting restarts the 0.2 second countdown, so several quick
            // releases give one synthetic right-click after the last of them.
            MouseLeftBtnUpTimer.Start();
        }

        /// <summary>
        /// Highlight or not depend on the models
        /// </summary>
        private void HistoryEditViewModel_EHistoryItemPreviewSourceMouseLeftButtonUpCommand(object obj)
        {
            HistoryEditViewModel_EHistoryItemPreviewMouseLeftButtonUpCommand(obj, true);
        }

        /// <summary>
        /// Highlight or not depend on the models
        /// </summary>
        private void HistoryEditViewModel_EHistoryItemPreviewTargetMouseLeftButtonUpCommand(object obj)
        {
            HistoryEditViewModel_EHistoryItemPreviewMouseLeftButtonUpCommand(obj, false);
        }

        /// <summary>
        /// Same payload and index filter as the mouse handler. It caches the box so that a
        /// highlight command chosen from the opened menu acts on it.
        /// </summary>
        private void HistoryEditViewModel_EHistoryItemSourceContextMenuOpening(object obj)
        {
            if (obj == null)
            { return; }

            object[] arrayArgs = (object[])obj;
            int eventItemIndex = (int)arrayArgs[1];
            if (eventItemIndex != this.ItemIndex)
            {
                // this is not trigger by currently item.
                return;
            }

            RichTextBox richTextBox = arrayArgs[0] as RichTextBox;

            // cache the RTB control for use.
            CurrentRTB = richTextBox;

            // Runs while the menu is opening, so the visibility strings are set before the menu is
            // shown.
            UpdateContextMenuBindings(richTextBox, true);
        }

        private void HistoryEditViewModel_EHistoryItemTargetContextMenuOpening(object obj)
        {
            if (obj == null)
            { return; }
            object[] arrayArgs = (object[])obj;
            int eventItemIndex = (int)arrayArgs[1];
            if (eventItemIndex != this.ItemIndex)
            {
                // this is not trigger by currently item.
                return;
            }

            RichTextBox richTextBox = arrayArgs[0] as RichTextBox;

            // cache the RTB control for use.
            CurrentRTB = richTextBox;

            UpdateContextMenuBindings(richTextBox, false);
        }

        /// <summary>
        /// Inner means every selected index is already highlighted. Outer means none is, or nothing
        /// is highlighted yet.
        /// </summary>
        private enum OverlapStatus
        {
            Outer,     // The boundary that select string belong to only outside the history highlight boundary, not overlap.
            Inner,
            Overlapped // just part ontop.
        }

        /// <summary>
        /// Maps the selection to plain-text offsets and sets the three menu strings from its
        /// OverlapStatus.
        /// </summary>
        private void UpdateContextMenuBindings(RichTextBox rtb, bool isSource)
        {
            #region Empty text selected.
            // With nothing selected, both menu entries are hidden.
            if (rtb.Selection.IsEmpty)
            {
                MenuItemHighlightVisibility = "Hide";
                MenuItemCancelHighlightVisibility = "Hide";
                ContextMenuItemNum = "Zero";
                return;
            }
            #endregion

            #region Caculate to determine if overlap.
            OverlapStatus overlap;
            // Offsets are the lengths of the text from the document start to each selection end.
            // In "Hello world", selecting "world" gives startIndex 6, stopIndex 11 and
            // selectLength 5.
            string origText = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Text;
            TextPointer contentStart = rtb.Document.ContentStart;
            TextRange selectionStart = new TextRange(contentStart, rtb.Selection.Start);
            TextRange selectionStop = new TextRange(contentStart, rtb.Selection.End);

            int startIndex = selectionStart.Text.Length;
            int stopIndex = selectionStop.Text.Length;
            int selectLength = stopIndex - startIndex;
            overlap = GetOverlapStatus(isSource, origText, startIndex, selectLength);
            #endregion

            #region Update ContextMenu strike status.
            // Outer offers only Highlight, Inner offers only Cancel Highlight, and Overlapped
            // offers both entries.
            switch (overlap)
            {
                case OverlapStatus.Outer:
                    MenuItemHighlightVisibility = "Show";
                    MenuItemCancelHighlightVisibility = "Hide";
                    ContextMenuItemNum = "One";
                    break;

                case OverlapStatus.Inner:
                    MenuItemHighlightVisibility = "Hide";
                    MenuItemCancelHighlightVisibility = "Show";
                    ContextMenuItemNum = "One";
                    break;

                case OverlapStatus.Overlapped:
                    MenuItemHighlightVisibility = "ShowBoth";
                    MenuItemCancelHighlightVisibility = "ShowBoth";
                    ContextMenuItemNum = "Two";
                    break;

                default:
                    break;
            }
            #endregion
        }

        /// <summary>
        /// All four commands follow the same lazy pattern. Each one calls OnHighlightCommand with
        /// its own isSource and doCancel pair.
        /// </summary>
        public DelegateCommand SourceHighlightCommand
        {
            get
            {
                if (sourceHighlightCommand == null)
                    sourceHighlightCommand = new DelegateCommand(OnSourceHighlightCommand);  // Event processing function.
                return sourceHighlightCommand;
            }
        }

        public DelegateCommand TargetHighlightCommand
        {
            get
            {
                if (targetHighlightCommand == null)
                    targetHighlightCommand = new DelegateCommand(OnTargetHighlightCommand);  // Event processing function.
                return targetHighlightCommand;
            }
        }

        public DelegateCommand SourceCancelHighlightCommand
        {
            get
            {
                if (sourceCancelHighlightCommand == null)
                    sourceCancelHighlightCommand = new DelegateCommand(OnSourceCancelHighlightCommand);  // Event processing function.
                return sourceCancelHighlightCommand;
            }
        }

        public DelegateCommand TargetCancelHighlightCommand
        {
            get
            {
                if (targetCancelHighlightCommand == null)
                    targetCancelHighlightCommand = new DelegateCommand(OnTargetCancelHighlightCommand);  // Event processing function.
                return targetCancelHighlightCommand;
            }
        }

        /// <param name="start">The string start char index of origText</param>
        /// <param name="length">The selected string length</param>
        /// <param name="pureText">The origText string text content.</param>
        private void UpdateHighlightData(bool isSource, bool doCancel, int start, int length, string pureText)
        {
            // step 1: update source list, for example add {30,32} to history list.
            List<int> sourceHistoryPoints;
            // Works on the source or target index list in place, so the change shows in
            // SourceHistoryPoints or TargetHistoryPoints at once.
            if (isSource)
            { sourceHistoryPoints = SourceHistoryPoints; }
            else
            { sourceHistoryPoints = TargetHistoryPoints; }
            // Adds or removes one index per selected character, and the Contains checks prevent
            // duplicates. Highlighting start 30, length 3 adds 30, 31 and 32, and cancelling the
            // same range removes them again.
            for (int i = start; i < start + length; i++)
            {
                if (doCancel)
                {
                    if (sourceHistoryPoints.Contains(i))
                    {
                        sourceHistoryPoints.Remove(i);
                    }
                }
                else
                {
                    if (!sourceHistoryPoints.Contains(i))
                    {
                        sourceHistoryPoints.Add(i);
                    }
                }

            }
            // GetStringPairsOfStartLength merges runs of consecutive values, so the list must be
            // sorted ascending.
            sourceHistoryPoints.Sort();

            // Copy the DisplayTextArgs as differntial for ValueChanged Event to handle.
            DisplayTextArgs toArgs = new DisplayTextArgs();
            // Copies the brushes and search pairs so that only highlightPairs differs from the
            // previous args.
            CopyArgs(toArgs, isSource ? DisplaySourceTextArgs : DisplayTargetTextArgs);

            // Update source highlight Data.
            string pairs = GetStringPairsOfStartLength(sourceHistoryPoints.ToArray());
            // For indices {4, 5, 9} this is "4,2;9,1;". An empty list gives an empty string.
            toArgs.highlightPairs = pairs;
            if (isSource)
            {
                // The args are assigned before the text, so the args are already current when the
                // DisplaySourceText change notification is raised. The text setter also updates
                // DisplaySourceText_latest and IsNullDisplayText, and may make IsChanged true.
                this.DisplaySourceTextArgs = toArgs;
                this.DisplaySourceText = pureText;
            }
            else
            {
                this.DisplayTargetTextArgs = toArgs;
                this.DisplayTargetText = pureText;
            }
        }

        #region Text format
        /// <summary>
        /// Each *Pairs string is a run of "start,length;" entries over plain-text character
        /// offsets, as built by GetStringPairsOfStartLength.
        /// </summary>
        public class DisplayTextArgs
        {
            public string highlightPairs;
            public SolidColorBrush highlightBrush;

            public string searchPairs;
            public SolidColorBrush searchBrush;
            public string searchFocusPairs;
            public SolidColorBrush searchFocusBrush;

            public bool isSource;
        }
        /// <summary>
        /// Copies fields one by one. The brushes are reference assignments, so both args objects
        /// share the same brush instances.
        /// </summary>
        private void CopyArgs(DisplayTextArgs toArgs, DisplayTextArgs sourceArgs)
        {
            toArgs.isSource = sourceArgs.isSource;

            toArgs.highlightPairs = sourceArgs.highlightPairs;
            toArgs.highlightBrush = sourceArgs.highlightBrush;

            toArgs.searchPairs = sourceArgs.searchPairs;
            toArgs.searchBrush = sourceArgs.searchBrush;
            toArgs.searchFocusPairs = sourceArgs.searchFocusPairs;
            toArgs.searchFocusBrush = sourceArgs.searchFocusBrush;

        }
        #endregion

        /// <summary>
        /// To convert { 4, 5, 9 } --> 4,2;9,1; 
        /// </summary>
        private string GetStringPairsOfStartLength(int[] array)
        {
            // startIndex marks the first position of the current run in the array. Tracing {4, 5,
            // 9}: at i=1 the next value 9 breaks the run, so "4,2;" is appended and startIndex
            // becomes 2. At i=2 the end of the array closes a one-element run, giving "9,1;".
            int startIndex = 0;
            int endIndex = 0;
            bool willExit = false;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < array.Length; i++)
            {
                // A run ends at the last element or before a gap larger than one. Equal neighbours
                // do not end a run.
                if (i + 1 == array.Length || array[i + 1] > array[i] + 1)
                {
                    endIndex = i;
                    willExit = true;
                }
                if (willExit)
                {
                    // Both branches give the same text for a one-element run, because endIndex -
                    // startIndex + 1 is 1 then.
                    if(endIndex - startIndex == 0)
                    {
                        sb.Append($"{array[startIndex]},1;");
                    }
                    else
                    {
                        sb.Append($"{array[startIndex]},{endIndex - startIndex + 1};");
                    }

                    // Starts the next run at the following element.
                    startIndex = i + 1;
                    endIndex = i + 1;
                    willExit = false;
                }
            }
            return sb.ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so every setter raises the event
        /// for itself.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Applies the background change to the live selection first, then records the same range
        /// in the index lists through UpdateHighlightData.
        /// </summary>
        private void OnHighlightCommand(bool isSource, bool doCancel)
        {
            RichTextBox richTextBox;
            richTextBox = CurrentRTB;

            // Offsets come from the same text-length calculation used in
            // UpdateContextMenuBindings, so menu state and stored data use the same indexing.
            string origText = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd).Text;
            TextPointer contentStart = richTextBox.Document.ContentStart;
            TextPointer selectionStart = richTextBox.Selection.Start;
            TextPointer selectionStop = richTextBox.Selection.End;
            TextRange range1 = new TextRange(contentStart, selectionStart);
            TextRange selectionStop2 = new TextRange(contentStart, selectionStop);

            int startIndex = range1.Text.Length;
            int stopIndex = selectionStop2.Text.Length;
            int selectLength = stopIndex - startIndex;

            #region  Correct Way to Highlight a Column of Words in WPF RichtextBox.
            TextSelection selection = richTextBox.Selection;
            // The highlight brush comes from the application resource
            // "TranslateView.Highlight.Background". Cancelling paints Transparent instead of
            // removing the background property.
            SolidColorBrush transColor = Application.Current.Resources["TranslateView.Highlight.Background"] as SolidColorBrush;
            selection.ApplyPropertyValue(TextElement.BackgroundProperty, doCancel ? Brushes.Transparent : transColor);
            #endregion

            // origText becomes the new display text, so any text the user edited in the box is
            // kept along with the highlight.
            UpdateHighlightData(isSource, doCancel, startIndex, selectLength, origText);
        }

        private void OnSourceHighlightCommand(object obj)
        {
            OnHighlightCommand(true, false);
        }

        private void OnSourceCancelHighlightCommand(object obj)
        {
            OnHighlightCommand(true, true);
        }

        private void OnTargetHighlightCommand(object obj)
        {
            OnHighlightCommand(false, false);
        }

        private void OnTargetCancelHighlightCommand(object obj)
        {
            OnHighlightCommand(false, true);
        }

        /// <summary>
        /// Turns the selection into a list of character indices and compares it with the stored
        /// highlight indices for the chosen side.
        /// </summary>
        private OverlapStatus GetOverlapStatus(bool isSource, string origText, int selectedStart, int selectedLength)
        {
            //determine if the current whether the first click.
            List<int> ListHistoryPoints;
            if (isSource)
            {
                ListHistoryPoints = SourceHistoryPoints;
            }
            else
            {
                ListHistoryPoints = TargetHistoryPoints;
            }

            // if histories is null, all can do highlight.
            if (ListHistoryPoints.Count == 0)
            {
                // With no highlights stored, any selection counts as Outer, so only Highlight is
                // offered.
                return OverlapStatus.Outer;
            }

            // special processing.(while data modified, origText is the new data)
            int lenghorigText = origText.Length;
            // Clamps the range to the current text. Text of length 10 with start 8 and length 5
            // gives length 2, so indices 8 and 9 are checked.
            if (selectedStart + selectedLength > lenghorigText)
            {
                selectedLength = lenghorigText - selectedStart;
            }

            // selectedEnd is inclusive. Start 3 and length 2 check indices 3 and 4.
            int selectedEnd = selectedStart + selectedLength - 1;
            List<int> currentTextPoints = new List<int>();   // the normal string index represention.
            for (int i = selectedStart; i <= selectedEnd; i++)
            {
                currentTextPoints.Add(i);
            }
            // With highlights {2, 3, 4}, selecting indices {3, 4} returns Inner. A selection of
            // length zero also returns Inner here, because All is true for an empty list.
            if (currentTextPoints.All(s => ListHistoryPoints.Contains(s)))
            {
                // inner when all selected in get highlight points.
                return OverlapStatus.Inner;
            }

            //To determine if the selected area the history selected area overlap (any overlap)
            List<int> result = ListHistoryPoints.Intersect(currentTextPoints).ToList();
            // With highlights {2, 3, 4}, the selection {4, 5, 6} shares index 4 and gives
            // Overlapped, and {7, 8} shares nothing and gives Outer.
            if (result.Count == 0)
            { return OverlapStatus.Outer; }
            else
            { return OverlapStatus.Overlapped; };
        }
        #endregion
    }
}
