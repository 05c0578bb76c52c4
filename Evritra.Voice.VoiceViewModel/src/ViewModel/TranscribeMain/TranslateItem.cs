/*
 * Holds one sentence's text, timing and speaker as a bindable object. TranscribeMainViewModel
 * matches a new result to a listed item by SentenceId plus the speaker's Name and copies the
 * result onto that item. Only SourceText, TargetText and IsCompleted raise a change notice; the
 * other properties are set silently.
 */
using System;

namespace Evritra.Voice.VoiceViewModel.ViewModel.TranscribeMain
{
    /// <summary>
    /// One sentence of a live transcription or translation, as the engine reports it. Later results
    /// of the same sentence update its text.
    /// </summary>
    public class TranslateItem : ViewModelBase
    {
        private string _sourceText;
        private string _targetText;
        private bool _isCompleted;

        /// <summary>
        /// A null or empty id makes the view model drop the result.
        /// </summary>
        public string SentenceId { get; set; }

        public int SequenceID { get; set; }

        public string SourceText
        {
            get { return _sourceText; }
            set
            {
                _sourceText = value;
                OnPropertyChanged("SourceText");
            }
        }

        public string TargetText
        {
            get { return _targetText; }
            set
            {
                _targetText = value;
                OnPropertyChanged("TargetText");
            }
        }

        /// <summary>
        /// Only set when the sentence is first listed: later results update the end offset and keep
        /// this one. Both offsets are stored as zero when null.
        /// </summary>
        public TimeSpan? CurrentItemStartOffset { get; set; }

        public TimeSpan? CurrentItemEndOffset { get; set; }

        public DateTime? CurrentTime { get; set; }

        public bool IsCompleted
        {
            get { return _isCompleted; }
            set
            {
                _isCompleted = value;
                OnPropertyChanged("IsCompleted");
            }
        }

        public Speaker CurrentPerson { get; set; }
    }
}
