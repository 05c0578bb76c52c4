/*
 * Stores one translation per JSON file: the source and target language codes plus a flat list of
 * segments, each holding both texts. SetTranslation overwrites the whole file, and GetTranslation
 * reads it back along with the language pair. GetLanguage lets SetTranslation keep an existing
 * language pair when the caller passes none. Side strings come from mSideValue, and times are
 * millisecond strings through HistoryListUtility.
 */
using Evritra.Voice.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore {
    public class HistoryTranslation {
        /// <summary>
        /// Lazily created singleton, using the same double-checked lock as HistoryTranscription.
        /// </summary>
        public static HistoryTranslation Instance {
            get {
                if (_instance == null) {
                    lock (_lock) {
                        if (_instance == null) {
                            _instance = new HistoryTranslation();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// If either language is null, both are taken from the existing file. When that file cannot
        /// be read, both become empty strings.
        /// </summary>
        public void SetTranslation(string pathName, string sourceLanguage, string targetLanguage, List<TranslationProperty> listProperty) {
            if (sourceLanguage == null || targetLanguage == null) {
                (sourceLanguage, targetLanguage) = GetLanguage(pathName);
            }

            // The file is rebuilt from listProperty alone, so segments already in the file are not
            // merged or kept.
            var jsonObject = new Translation {
                type = "translation",
                sourceLanguage = sourceLanguage,
                targetLanguage = targetLanguage,
                content = new Content[listProperty.Count]
            };
            for (int i = 0; i < listProperty.Count; i++) {
                jsonObject.content[i] = new Content {
                    side = mSideValue[(int)listProperty[i].side],
                    start = HistoryListUtility.TimeSpanToStringMill(listProperty[i].start),
                    end = HistoryListUtility.TimeSpanToStringMill(listProperty[i].end),
                    sourceText = listProperty[i].sourceText,
                    targetText = listProperty[i].targetText,
                };
            }

            // A write failure is only logged.
            try {
                File.WriteAllText(pathName, JsonConvert.SerializeObject(jsonObject));
            } catch (Exception ex) {
                Logger.Instance.Error(ClassName, "SetTranslation", "Failed for {0}", ex.Message);
            }
        }

        /// <summary>
        /// source and target are set before the segments are read. On a read or parse failure the
        /// method returns null and leaves them unchanged, and an empty file makes jsonObject null,
        /// which throws inside the try. Segments with an unknown side are logged and skipped.
        /// </summary>
        public List<TranslationProperty> GetTranslation(string pathName, ref string source, ref string target) {
            Translation jsonObject;
            try {
                jsonObject = JsonConvert.DeserializeObject<Translation>(File.ReadAllText(pathName));
                source = jsonObject.sourceLanguage;
                target = jsonObject.targetLanguage;
            } catch (Exception ex) {
                Logger.Instance.Error(ClassName, "GetTranscription", "Failed for {0}", ex.Message);
                return null;
            }

            var result = new List<TranslationProperty>();
            foreach (var i in jsonObject.content) {
                SpeechSide side;
                if (string.Equals(i.side, mSideValue[0])) {
                    side = SpeechSide.Local;
                } else if (string.Equals(i.side, mSideValue[1])) {
                    side = SpeechSide.Remote;
                } else {
                    Logger.Instance.Error(ClassName, "GetTranscription", "unknow side string {0}", i.side);
                    continue;
                }
                result.Add(new TranslationProperty {
                    side = side,
                    start = HistoryListUtility.StringToTimeSpanMill(i.start),
                    end = HistoryListUtility.StringToTimeSpanMill(i.end),
                    sourceText = i.sourceText,
                    targetText = i.targetText,
                });
            }

            return result;
        }

        /// <summary>
        /// Returns a pair of empty strings when the file is missing or cannot be parsed.
        /// </summary>
        public (string, string) GetLanguage(string pathName) {
            Translation jsonObject;
            try {
                jsonObject = JsonConvert.DeserializeObject<Translation>(File.ReadAllText(pathName));
            } catch (Exception ex) {
                Logger.Instance.Error(ClassName, "GetLanguage", "Failed for {0}", ex.Message);
                return (string.Empty, string.Empty);
            }

            return (jsonObject.sourceLanguage, jsonObject.targetLanguage);
        }

        /// <summary>
        /// Private JSON shape: the language pair sits once at the top, and each content entry
        /// carries its own side, times and both texts.
        /// </summary>
        private class Translation {
            public string type { get; set; }
            public string sourceLanguage { get; set; }
            public string targetLanguage { get; set; }
            public Content[] content { get; set; }
        }

        private class Content {
            public string side { get; set; }
            public string start { get; set; }
            public string end { get; set; }
            public string sourceText { get; set; }
            public string targetText { get; set; }
        }

        /// <summary>
        /// Like GetLanguage, this logs and returns null on any read or parse exception, including a
        /// missing file.
        /// </summary>
        private Translation GetJsonObject(string pathName) {
            try {
                return JsonConvert.DeserializeObject<Translation>(File.ReadAllText(pathName));
            } catch (Exception ex) {
                Logger.Instance.Error(ClassName, "GetContents", "Failed for {0}", ex.Message);
                return null;
            }
        }

        private static readonly string ClassName = "HistoryTranslation";
        private static readonly object _lock = new object();
        private static HistoryTranslation _instance = null;
        /// <summary>
        /// The (int)side cast in SetTranslation indexes this array, and GetTranslation matches
        /// against the same two strings.
        /// </summary>
        private static readonly string[] mSideValue = new string[] { "local", "remote" };
    }
}
