/*
 * Plain data classes for saved meeting history: list entries with times, name, sync flag,
 * duration, id and nested sub-entries; trash records; and timed transcription and translation
 * segments. HistoryTranscription and HistoryTranslation convert the segment classes to and from
 * their JSON files.
 */
using System;
using System.Collections.Generic;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore {
    public class HistoryProperty {
        public MeetingType Type {
            get; set;
        }

        public DateTime CreateTime {
            get; set;
        }

        public DateTime ModifyTime {
            get; set;
        }

        public DateTime TxtModifyTime {
            get; set;
        }

        public string Name {
            get; set;
        }

        public bool IsSynced {
            get; set;
        }

        public TimeSpan Duration {
            get; set;
        }

        public string ItemID {
            get; set;
        }

        public List<HistoryProperty> SubItems {
            get; set;
        }

        /// <summary>
        /// Copies each property from source. SubItems is assigned by reference, so the copy and the
        /// source share one list, and changes to it show through both.
        /// </summary>
        public HistoryProperty(HistoryProperty source) {
            Type = source.Type;
            CreateTime = source.CreateTime;
            ModifyTime = source.ModifyTime;
            TxtModifyTime = source.TxtModifyTime;
            Name = source.Name;
            IsSynced = source.IsSynced;
            Duration = source.Duration;
            ItemID = source.ItemID;
            SubItems = source.SubItems;
        }

        public HistoryProperty() { }
    }

    /// <summary>
    /// Pairs an item id with the time it was deleted.
    /// </summary>
    public class TrashProperty {
        public DateTime DeleteTime {
            get; set;
        }
        public string ItemID {
            get; set;
        }
    }

    /// <summary>
    /// One transcribed segment: who spoke (side), its start and end offsets, and the text. When
    /// stored, side becomes "local" or "remote" and the times become millisecond strings.
    /// </summary>
    public class TranscriptionProperty {
        public SpeechSide side {
            get; set;
        }

        public TimeSpan start {
            get; set;
        }

        public TimeSpan end {
            get; set;
        }

        public string text {
            get; set;
        }
    }

    /// <summary>
    /// One translated segment. It has the same timing and side fields as TranscriptionProperty and
    /// holds both the source text and the target text.
    /// </summary>
    public class TranslationProperty {
        public SpeechSide side {
            get; set;
        }

        public TimeSpan start {
            get; set;
        }

        public TimeSpan end {
            get; set;
        }

        public string sourceText {
            get; set;
        }

        public string targetText {
            get; set;
        }
    }
}
