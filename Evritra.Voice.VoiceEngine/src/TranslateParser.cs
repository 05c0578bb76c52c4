/*
 * Turns JSON strings into data objects using Newtonsoft's JObject. ParseResult builds one
 * TranslationItem per streamed message, ParseConfigInfo builds the language and
 * transcription-service lists, and ParseTranscribeField reads scene/name pairs. Callers reach all
 * three through the lazily created shared Instance. ParseResult keeps the last sentence ID between
 * calls, so the order in which messages are passed in decides which items are flagged as new. Each
 * parse method catches its own exceptions, logs the exception message and returns null instead of
 * throwing.
 */
using Evritra.Voice.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Evritra.Voice.VoiceEngine
{
    class TranslateParser
    {
        #region

        private static object _sLock = new object();
        private static TranslateParser _sInstance = null;
        private static string ClassName = typeof(TranslateParser).Name;

        /// <summary>
        /// Holds the sentence ID of the last message ParseResult saw, before the speaker ID is
        /// appended to it. The value persists across calls on the shared instance and starts as
        /// null, so the first message carrying a sentenceId is reported as new.
        /// </summary>
        private string _curSentenceId;

        #endregion


        #region Constructor

        TranslateParser()
        {
        }
        #endregion


        public static TranslateParser Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new TranslateParser();
                        }
                    }
                }
                return _sInstance;
            }
        }

        public TranslationItem ParseResult(string message)
        {
            try
            {
                // The full raw message is logged at Info level before any validation, including
                // empty messages.
                Evritra.Voice.Common.Logger.Instance.Info("TranslateParser", "ParseResult", "TranslateData is {0}", new object[] { message });

                // Null, empty or whitespace-only input returns null and leaves the stored sentence
                // ID unchanged.
                if (string.IsNullOrWhiteSpace(message))
                {
                    return null;
                }
                JObject vJobject = JObject.Parse(message);
                if (vJobject == null)
                {
                    return null;
                }
                // Each field is copied only when its key is present; missing keys leave the item's
                // defaults. If source or target is present but is not a JSON object, indexing into
                // it throws, and the whole message yields null.
                TranslationItem vResult = new TranslationItem();
                if (vJobject["source"] != null)
                {
                    if (vJobject["source"]["language"] != null)
                    {
                        vResult.SourceLang = vJobject["source"]["language"].ToString();
                    }
                    if (vJobject["source"]["text"] != null)
                    {
                        vResult.SourceText = vJobject["source"]["text"].ToString();
                    }
                }
                if (vJobject["target"] != null)
                {
                    if (vJobject["target"]["language"] != null)
                    {
                        vResult.Targetlang = vJobject["target"]["language"].ToString();
                    }
                    if (vJobject["target"]["text"] != null)
                    {
                        vResult.TargetText = vJobject["target"]["text"].ToString();
                    }
                }
                // IsNew is true only when sentenceId is present and differs from the previous
                // message's ID. For example, IDs "7", "7", "8" give true, false, true. A message
                // without sentenceId reports false and leaves the stored ID as it is.
                vResult.IsNew = false;
                if (vJobject["sentenceId"] != null)
                {
                    string strsentenceId = vJobject["sentenceId"].ToString();
                    if (strsentenceId != _curSentenceId)
                    {
                        _curSentenceId = strsentenceId;
                        vResult.IsNew = true;
                    }
                    vResult.SentenceId = strsentenceId;
                }
                if (vJobject["dialogid"] != null)
                {
                    vResult.DislodId = vJobject["dialogid"].ToString();
                }
                if (vJobject["channelId"] != null)
                {
                    vResult.SpeakerId = vJobject["channelId"].ToString();
                }
                if (vJobject["seq"] != null)
                {
                    vResult.SequenceID = vJobject["seq"].ToString();
                }
                // The finished, cur_offset and cur_time values are parsed strictly. A value that
                // fails to parse throws, and the catch discards the whole item, returning null
                // rather than a partial result.
                if (vJobject["finished"] != null)
                {
                    vResult.IsEnd = Boolean.Parse(vJobject["finished"].ToString());
                }
                if (vJobject["cur_offset"] != null)
                {
                    // cur_offset is read as milliseconds, so a value of 1500 becomes a TimeSpan of
                    // 1.5 seconds.
                    vResult.CurrentOffset = TimeSpan.FromMilliseconds(Double.Parse(vJobject["cur_offset"].ToString()));
                }
                if (vJobject["cur_time"] != null)
                {
                    // The DateTime(long) constructor takes ticks of 100 nanoseconds each, so
                    // cur_time must be given in ticks, not in seconds or milliseconds.
                    vResult.CurrentTime = new DateTime(long.Parse(vJobject["cur_time"].ToString()));
                }
                // The speaker ID is appended after the IsNew check. The comparison therefore uses
                // the bare sentenceId, while the returned SentenceId is the combined value:
                // sentence "7" on channel "2" becomes "72". Without a sentenceId the result is
                // just the channel ID.
                vResult.SentenceId += vResult.SpeakerId;

                Evritra.Voice.Common.Logger.Instance.Info("TranslateParser", "ParseResult", "TranslateData end");
                return vResult;
            }
            catch (Exception e)
            {
                // Only the exception message is logged. The caller receives null both for bad
                // input and for failures.
                Evritra.Voice.Common.Logger.Instance.Error(ClassName, "ParseResult", "Exception={0}", new object[] { e.Message });
            }
            return null;
        }

        public LanguagesConfigData ParseConfigInfo(string config)
        {
            try
            {
                // Only null or empty text is rejected here. Whitespace-only text reaches
                // JObject.Parse, throws there, and returns null through the catch.
                if (string.IsNullOrEmpty(config))
                {
                    return null;
                }
                LanguagesConfigData vResult = new LanguagesConfigData();
                JObject vJobject = JObject.Parse(config);
                if (vJobject == null)
                {
                    return null;
                }
                // Every entry under language is read, but only entries whose id equals "chinese"
                // or "english", ignoring case, are kept; all others are dropped. If the language
                // key is absent, both language lists stay unset.
                if (vJobject["language"] != null)
                {
                    List<LanguagesConfigItem> langList = new List<LanguagesConfigItem>();
                    foreach (JToken jtoken in vJobject["language"].Children())
                    {
                        LanguagesConfigItem item = new LanguagesConfigItem();
                        item.ID = jtoken["id"]?.ToString();
                        item.Name = jtoken["name"]?.ToString();
                        item.NativeName = jtoken["nativeName"]?.ToString();
                        if (StringComparer.OrdinalIgnoreCase.Equals(item.ID, "chinese")
                            || StringComparer.OrdinalIgnoreCase.Equals(item.ID, "english"))
                        {
                            langList.Add(item);
                        }
                    }
                    vResult.FromLanguages = langList;

                    // FromLanguages and ToLanguages refer to the same List instance, so adding to
                    // or removing from one also changes the other.
                    vResult.ToLanguages = langList;
                }
                if (vJobject["service"] != null)
                {
                    List<TranscribeServItem> transServices = new List<TranscribeServItem>();
                    // Services are flattened into one item per support entry. A service with two
                    // support entries yields two items, each repeating the service's id, type and
                    // description with its own source/target pair. A service without a support key
                    // yields no items.
                    foreach (JToken jtoken in vJobject["service"].Children())
                    {
                        string strId = jtoken["id"]?.ToString();
                        string strType = jtoken["type"]?.ToString();
                        string strDescrip = jtoken["description"]?.ToString();
                        if(jtoken["support"] != null)
                        {
                            foreach (JToken jtokenItem in jtoken["support"].Children())
                            {
                                TranscribeServItem item = new TranscribeServItem();
                                item.serviceId = strId;
                                item.serviceType = strType;
                                item.description = strDescrip;
                                item.srcLang = jtokenItem["source"]?.ToString();
                                item.dstlang = jtokenItem["target"]?.ToString();
                                transServices.Add(item);
                            }
                        }
                    }
                    vResult.TransServices = transServices;
                }
                // The default service carries only id, type and description; its srcLang and
                // dstlang stay unset.
                if (vJobject["defaultservice"] != null)
                {
                    TranscribeServItem item = new TranscribeServItem();
                    item.serviceId = vJobject["defaultservice"]["id"]?.ToString();
                    item.serviceType = vJobject["defaultservice"]["type"]?.ToString();
                    item.description = vJobject["defaultservice"]["description"]?.ToString();
                    vResult.DefaultTransService = item;
                }
                
                return vResult;
            }
            catch (Exception ex)
            {
                Evritra.Voice.Common.Logger.Instance.Error(ClassName, "ParseConfigInfo", "Exception={0}", new object[] { ex.Message });
            }
            return null;
        }

        public List<KeyValuePair<string ,string >> ParseTranscribeField(string config)
        {
            try
            {

                // No empty check comes before Parse, so null or empty config fails inside the
                // parse and returns null through the catch.
                JObject vJobject = JObject.Parse(config);
                if (vJobject == null || vJobject["data"] == null)
                {
                    return null;
                }
                List<KeyValuePair<string,string>> res= new List<KeyValuePair<string, string>>();
                foreach (JToken jtoken in vJobject["data"].Children())
                {
                    // Entries missing either scene or name are skipped. Duplicate scenes are kept
                    // in their original order, because the result is a list of pairs rather than a
                    // dictionary.
                    if (jtoken["scene"] != null && jtoken["name"] != null)
                    {
                        res.Add(new KeyValuePair<string, string>( jtoken["scene"].ToString(), jtoken["name"].ToString()));
                    }
                }
                return res;
            }
            catch (Exception e)
            {
                Evritra.Voice.Common.Logger.Instance.Error(ClassName, "ParseTranscribeField", "Exception={0}", new object[] { e.Message });
            }
            return null;
        }
    }
}
