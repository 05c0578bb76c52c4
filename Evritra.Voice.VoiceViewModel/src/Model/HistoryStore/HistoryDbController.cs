using Evritra.Voice.Common;
using System.Linq.Expressions;
using System.Timers;
using Evritra.Voice.VoiceViewModel.Common;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
    /// <summary>
    /// History category; ALL is a filter value, not a stored type.
    /// </summary>
    public enum MeetingType
    {
        /// <summary>
        /// Folder
        /// </summary>
        Folder,

        /// <summary>
        /// Recording(.AMM/.WAV)
        /// </summary>
        Recording,

        /// <summary>
        /// Transcription(.TXT)
        /// </summary>
        Transcription,

        /// <summary>
        /// Translation
        /// </summary>
        Translation,

        ALL,

        // Other names the views use for the members above.
        RECORD = Recording,
        RecordAudio = Recording,
        TRANSCRIPTION = Transcription,
        Transcribe = Transcription,
        FileTranscription = Transcription,
        TRANSLATION = Translation,
    }

    /// <summary>
    /// Kind of an item shown in the meeting history list.
    /// </summary>
    public enum MeetingHisItemType
    {
        Folder,
        Audio,
        Transcribe,
        Translate,
    }

    /// <summary>
    /// State of a history entry.
    /// </summary>
    public enum MeetingHisState
    {
        Recording,
        Text,
        Audio,
    }
}
