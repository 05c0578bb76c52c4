/*
 * Stores transcriptions in one JSON file per path, with one content block per language. The newest
 * written language is always kept first in the array. AddTranscription reads the file, inserts or
 * replaces the block for a language at index 0, and writes the whole file back. The read methods
 * go through GetJsonObject, which returns null on a missing or unreadable file. PropertyToJson and
 * JsonToProperty translate between TranscriptionProperty lists and the stored sentences, using
 * mSideValue for the side strings.
 */
using Evritra.Voice.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore {
    public class HistoryTranscription {
        /// <summary>
        /// Double-checked locking creates the single instance on first access. The outer check
        /// avoids taking the lock once the instance exists.
        /// </summary>
        public static HistoryTranscription Instance {
            get {
                if (_instance == null) {
                    lock (_lock) {
                        if (_instance == null) {
                            _instance = new HistoryTranscription();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// The new content goes to slot 0, and earlier languages shift one place right. Example:
        /// content [en, ja, fr] with language "fr" gives replaceIndex 2, the shift yields [en, en,
        /// ja], and slot 0 becomes the new fr giving [fr, en, ja]. A new language "de" on [en, ja]
        /// grows the array to 3 first, giving [de, en, ja].
        /// </summary>
        public void AddTranscription(string pathName, string language, List<TranscriptionProperty> listProperty) {
            Transcription jsonObject = null;
            try {
                if (File.Exists(pathName)) {
                    jsonObject = JsonConvert.DeserializeObject<Transcription>(File.ReadAllText(pathName));
                }
            } catch (JsonException ex) {
                Logger.Instance.Error(ClassName, "AddTranscription", "Failed for {0}", ex.Message);
            } catch (Exception ex) {
                Logger.Instance.Error(ClassName, "AddTranscription", "Failed for {0}", ex.Message);
                return;
            }
            // A fresh object gets a one-slot array, which is filled at the assignment below.
            if (jsonObject == null) {
                jsonObject = new Transcription {
                    type = "transcription",
                    content = new Content[1],
                };
            } else {
                int replaceIndex = -1;
                for (int i = 0; i < jsonObject.content.Length; i++) {
                    // String.Equals here is an ordinal, case-sensitive match on the language code.
                    if (jsonObject.content[i].language.Equals(language)) {
                        replaceIndex = i;
                        break;
                    }
                }

                // The language was not found, so the array grows by one. The target becomes the
                // new last slot, so the shift below moves every existing entry.
                if (replaceIndex == -1) {
                    var tempArray = jsonObject.content;
                    Array.Resize(ref tempArray, jsonObject.content.Length + 1);
                    replaceIndex = tempArray.Length - 1;
                    jsonObject.content = tempArray;
                }

                // Copies run from right to left, so each entry moves before its old slot is
                // overwritten. The entry at replaceIndex is lost and slot 0 is left free.
                for (int i = replaceIndex - 1; i >= 0; i--) {
                    jsonObject.content[i + 1] = jsonObject.content[i];
                }
            }

            jsonObject.content[0] = PropertyToJson(language, listProperty);

            // A write failure is logged and not rethrown, so callers cannot tell whether the save
            // happened.
            try {
                File.WriteAllText(pathName, JsonConvert.SerializeObject(jsonObject));
            } catch (Exception ex) {
                Logger.Instance.Error(ClassName, "AddTranscription", "Failed for {0}", ex.Message);
            }
        }

        /// <summary>
        /// A null language returns the first block, which is the most recently added one. The
        /// method returns null when the file is missing or unreadable, or when no block matches.
        /// </summary>
        public List<TranscriptionProperty> GetTranscription(string pathName, string language) {
            var jsonObject = GetJsonObject(pathName);
            if (jsonObject == null) {
                return null;
            }

            if (language == null) {
                return JsonToProperty(jsonObject.content[0]);
            } else {
                foreach (var i in jsonObject.content) {
                    if (i.language.Equals(language)) {
                        return JsonToProperty(i);
                    }
                }
            }

            return null;
        }

        public bool ExistTranscription(string pathName, string language) {
            var jsonObject = GetJsonObject(pathName);
            if (jsonObject == null) {
                return false;
            }

            foreach (var i in jsonObject.content) {
                if (i.language.Equals(language)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Languages are listed in stored order, which is most recent first. The result is null if
        /// the file cannot be read.
        /// </summary>
        public string[] ExistTranscriptionList(string pathName) {
            var jsonObject = GetJsonObject(pathName);
            if (jsonObject == null) {
                return null;
            }
            var result = new string[jsonObject.content.Length];
            for (int i = 0; i < jsonObject.content.Length; i++) {
                result[i] = jsonObject.content[i].language;
            }

            return result;
        }

        /// <summary>
        /// These private classes mirror the JSON layout. Their lowercase property names are the
        /// JSON keys.
        /// </summary>
        private class Transcription {
            public string type { get; set; }
            public Content[] content { get; set; }
        }

        private class Content {
            public string language { get; set; }
            public Sentence[] sentence { get; set; }
        }

        private class Sentence {
            public string side { get; set; }
            public string start { get; set; }
            public string end { get; set; }
            public string text { get; set; }
        }

        /// <summary>
        /// Returns null when the file does not exist or when reading or parsing throws; a parse
        /// failure is also logged.
        /// </summary>
        private Transcription GetJsonObject(string pathName) {
            try {
                if (!File.Exists(pathName)) {
                    return null;
                }

                return JsonConvert.DeserializeObject<Transcription>(File.ReadAllText(pathName));
            } catch (Exception ex) {
                Logger.Instance.Error(ClassName, "GetContents", "Failed for {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Casting side to int indexes mSideValue, so a value outside 0..1 throws
        /// IndexOutOfRangeException. Times are stored as millisecond strings through
        /// HistoryListUtility.
        /// </summary>
        private Content PropertyToJson(string language, List<TranscriptionProperty> listProperty) {
            var result = new Content {
                language = language,
                sentence = new Sentence[listProperty.Count]
            };
            for (int i = 0; i < listProperty.Count; i++) {
                result.sentence[i] = new Sentence {
                    side = mSideValue[(int)listProperty[i].side],
                    start = HistoryListUtility.TimeSpanToStringMill(listProperty[i].start),
                    end = HistoryListUtility.TimeSpanToStringMill(listProperty[i].end),
                    text = listProperty[i].text,
                };
            }
            return result;
        }

        /// <summary>
        /// Sentences whose side is neither "local" nor "remote" are logged and skipped, so the list
        /// can be shorter than the stored array.
        /// </summary>
        private List<TranscriptionProperty> JsonToProperty(Content content) {
            var result = new List<TranscriptionProperty>();
            foreach (var i in content.sentence) {
                SpeechSide side;
                if (string.Equals(i.side, mSideValue[0])) {
                    side = SpeechSide.Local;
                } else if (string.Equals(i.side, mSideValue[1])) {
                    side = SpeechSide.Remote;
                } else {
                    Logger.Instance.Error(ClassName, "JsonToProperty", "unknow side string {0}", i.side);
                    continue;
                }

                result.Add(new TranscriptionProperty {
                    side = side,
                    start = HistoryListUtility.StringToTimeSpanMill(i.start),
                    end = HistoryListUtility.StringToTimeSpanMill(i.end),
                    text = i.text
                });
            }
            return result;
        }

        private static readonly string ClassName = "HistoryTranscription";
        private static readonly object _lock = new object();
        private static HistoryTranscription _instance = null;
        /// <summary>
        /// Index 0 is used for SpeechSide.Local and index 1 for SpeechSide.Remote, both when
        /// writing and when reading.
        /// </summary>
        private static readonly string[] mSideValue = new string[] { "local", "remote" };
    }
}
