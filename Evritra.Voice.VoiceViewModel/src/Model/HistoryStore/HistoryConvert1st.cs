using System;
using System.Collections.Generic;
using System.IO;
using Evritra.Voice.Common;
using Evritra.Voice.Common.Settings;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
    /// <summary>
    /// Import of the first records format: one folder per meeting under "records folder\user name\",
    /// each holding a History.json list of ZDEL_MeetingHistoryContentItem lines and, when the
    /// audio was kept, one .wav file. Each meeting becomes a transcription (or a translation when
    /// its lines carry target text) in the current store.
    /// </summary>
    public class HistoryConvert1st
    {
        private const string ClassName = nameof(HistoryConvert1st);
        private const string HISTORY_FILE = "History.json";
        private static readonly object _lock = new object();
        private static HistoryConvert1st _instance;

        /// <summary>
        /// Meeting folders of the first format that have been read, removed by RemoveMeetingNotes.
        /// </summary>
        private readonly List<string> mReadFolders = new List<string>();

        public static HistoryConvert1st Instance
        {
            get
            {
                // Double-checked locking creates a single instance even when first accessed from
                // several threads.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new HistoryConvert1st();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Adds the user's meetings of the first format to list, with their texts and audio written
        /// into rootPath. Returns true when at least one meeting was read.
        /// </summary>
        public bool Read1stMeetingNotes(List<HistoryProperty> list, string userName, string rootPath)
        {
            // Clearing here means RemoveMeetingNotes deletes only the folders from the latest
            // read.
            mReadFolders.Clear();
            string oldFolder = MeetingAssistantSetting.Instance.ReadSetting(MeetingAssistantSetting.SettingItem.RecordDir)
                               + "\\" + userName + "\\";
            if (!Directory.Exists(oldFolder))
            {
                return false;
            }

            foreach (var folder in Directory.GetDirectories(oldFolder))
            {
                string historyFile = Path.Combine(folder, HISTORY_FILE);
                if (!File.Exists(historyFile))
                {
                    continue;
                }

                try
                {
                    // A folder is recorded only after ReadMeeting returns, so a meeting that
                    // failed to parse is never deleted by RemoveMeetingNotes.
                    list.Add(ReadMeeting(folder, historyFile, rootPath));
                    mReadFolders.Add(folder);
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, "Read1stMeetingNotes", folder + ": " + e.Message);
                }
            }

            // Returns false when the user folder exists but no History.json in it could be read.
            return mReadFolders.Count > 0;
        }

        public void RemoveMeetingNotes()
        {
            foreach (var folder in mReadFolders)
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, "RemoveMeetingNotes", e.Message);
                }
            }

            // Folders that failed to delete are dropped as well, so a second call does nothing.
            mReadFolders.Clear();
        }

        private HistoryProperty ReadMeeting(string folder, string historyFile, string rootPath)
        {
            var lines = JArray.Parse(File.ReadAllText(historyFile));
            var transcription = new List<TranscriptionProperty>();
            var translation = new List<TranslationProperty>();
            string sourceLanguage = null, targetLanguage = null;
            bool isTranslation = false;
            // Any array element that is not an object throws here, and the caller logs and skips
            // that folder.
            foreach (JObject line in lines)
            {
                // Older lines name the start offset "TimeOffset"; speaker id "1" is the local side.
                var start = (TimeSpan?)(line["TimeStartOffset"] ?? line["TimeOffset"]) ?? TimeSpan.Zero;
                // A line without an end offset ends where it starts.
                var end = (TimeSpan?)line["TimeEndOffset"] ?? start;
                var side = ((string)line["ItemSpeaker"]?["Id"])?.Trim() == "1" ? SpeechSide.Local : SpeechSide.Remote;
                string sourceText = (string)line["SourceText"];
                string targetText = (string)line["TargetText"];
                // The first line that carries a language decides it for the whole meeting.
                sourceLanguage = sourceLanguage ?? (string)line["ItemSourceLanguage"]?["ID"];
                targetLanguage = targetLanguage ?? (string)line["ItemTargetLanguage"]?["ID"];
                // A single line with target text makes the whole meeting a translation, so both
                // lists are built for every line.
                isTranslation |= !string.IsNullOrEmpty(targetText);
                transcription.Add(new TranscriptionProperty { side = side, start = start, end = end, text = sourceText });
                translation.Add(new TranslationProperty
                {
                    side = side, start = start, end = end, sourceText = sourceText, targetText = targetText
                });
            }

            var info = new DirectoryInfo(folder);
            var item = new HistoryProperty
            {
                Type = isTranslation ? MeetingType.Translation : MeetingType.Transcription,
                CreateTime = info.CreationTime,
                ModifyTime = info.LastWriteTime,
                TxtModifyTime = File.GetLastWriteTime(historyFile),
                Name = info.Name,
                IsSynced = false,
                Duration = transcription.Count > 0 ? transcription[transcription.Count - 1].end : TimeSpan.Zero,
                ItemID = Guid.NewGuid().ToString(),
                SubItems = null
            };

            // rootPath is joined without a separator, so it must already end with one.
            string textPath = rootPath + item.ItemID + ".txt";
            if (isTranslation)
            {
                HistoryTranslation.Instance.SetTranslation(textPath, sourceLanguage ?? string.Empty,
                    targetLanguage ?? string.Empty, translation);
            }
            else
            {
                HistoryTranscription.Instance.AddTranscription(textPath, sourceLanguage ?? string.Empty, transcription);
            }

            // Only the first .wav found is moved into the store; any others stay behind and go
            // when the folder is deleted.
            foreach (var wav in Directory.GetFiles(folder, "*.wav"))
            {
                File.Move(wav, rootPath + item.ItemID + ".wav");
                break;
            }

            return item;
        }
    }
}
