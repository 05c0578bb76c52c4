/*
 * Process-wide holder of the voice service settings: a lazily created single instance owns one
 * VsiProperty, which UpdateProperty fills from an ID, a token and two configuration fetches and
 * then passes to VoiceEngineController. GetVoiceToTextServiceInfo reads that stored configuration
 * to choose a service for a language pair, and it reports false until a token and a configuration
 * are present. Client messages are handled on the thread pool, where a "Property_Query" command
 * builds a JSON reply describing the current property.
 */
using System;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Newtonsoft.Json;

namespace Evritra.Voice.VoiceEngine.Setting
{
    public class VoicePropertyManager
    {
        private static string ClassName = typeof(VoicePropertyManager).Name;
        private static object _sLock = new object();

        private static VoicePropertyManager _sInstance;

        /// <summary>
        /// Common property
        /// </summary>
        #region Common property
        /// <summary>
        /// Voice property
        /// </summary>
        public VsiProperty _vsiProperty { get; private set; }

        /// <summary>
        /// True only when a property exists and its AuthToken is non-empty; calling UpdateProperty
        /// with an empty token turns this back to false.
        /// </summary>
        public bool IsVsiAvailable
        {
            get
            {
                if (_vsiProperty != null && !string.IsNullOrEmpty(_vsiProperty.AuthToken))
                {
                    return true;
                }
                return false;
            }
        }
        #endregion

        #region Initialize method

        private VoicePropertyManager()
        {
            _vsiProperty = new VsiProperty();
        }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static VoicePropertyManager Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new VoicePropertyManager();
                        }
                    }
                }
                return _sInstance;
            }
        }
        #endregion

        #region public method

        #region VoiceToText
        public bool UpdateProperty(string evritraId, string token)
        {
            // Locks on the shared property object itself, so concurrent updates apply their ID,
            // token and configuration one after another.
            lock (_vsiProperty)
            {
                // A null or empty token clears only AuthToken and leaves the ID and the
                // configuration in place; on both paths the controller is notified and true is
                // returned.
                if (!String.IsNullOrEmpty(token))
                {
                    try
                    {
                        _vsiProperty.EvritraID = evritraId;
                        _vsiProperty.AuthToken = token;
                        HttpRequestAgent.CuiToken = _vsiProperty.AuthToken;

                        string jsonString1 = HttpRequestAgent.GetVTTConfig();
                        // The configuration is parsed only for a non-null reply, while the field
                        // list below also skips empty replies; an exception at any step skips the
                        // rest of the block, so values already assigned are kept.
                        if (jsonString1 != null)
                        {
                            _vsiProperty.VoiceToTextConfig = TranslateParser.Instance.ParseConfigInfo(jsonString1);
                        }

                        string jsonString2 = HttpRequestAgent.GetTranslationField();
                        if (!string.IsNullOrEmpty(jsonString2))
                        {
                            _vsiProperty.TranscribeField = TranslateParser.Instance.ParseTranscribeField(jsonString2);
                        }
                    }
                    catch (Exception)
                    {
                        // if occur above exception, just ignore, continue param output
                    }
                }
                else
                {
                    _vsiProperty.AuthToken = null;
                }
            }
            // Runs outside the lock and hands over the same shared property object on both the set
            // path and the clear path.
            VoiceEngineController.Instance.UpdatePropertyEvent(_vsiProperty);
            return true;
        }

        /// <summary>
        /// Returns false, leaving both ref values untouched, unless a token and a configuration
        /// exist and both language IDs appear in the source and target lists. Otherwise it fills in
        /// the default service, which is null when there is none, and the first TransServices entry
        /// whose source and target match exactly overrides it. For example, "en" to "ja" with an
        /// entry for that pair returns that entry's ID and type, and without such an entry it
        /// returns the default's.
        /// </summary>
        public bool GetVoiceToTextServiceInfo(string srcLanguage, string dstLanguage, ref string serviceType, ref string serviceId)
        {
            if (!IsVsiAvailable || _vsiProperty.VoiceToTextConfig == null)
            {
                return false;
            }
            LanguagesConfigItem sourceLanguage = _vsiProperty.VoiceToTextConfig.FromLanguages.Find(lang => lang.ID == srcLanguage);
            LanguagesConfigItem targetLanguage = _vsiProperty.VoiceToTextConfig.ToLanguages.Find(lang => lang.ID == dstLanguage);

            if (targetLanguage == null || sourceLanguage == null)
            {
                return false;
            }
            
            serviceId = _vsiProperty.VoiceToTextConfig.DefaultTransService?.serviceId;
            serviceType = _vsiProperty.VoiceToTextConfig.DefaultTransService?.serviceType; ;

            foreach (TranscribeServItem service in _vsiProperty.VoiceToTextConfig.TransServices)
            {
                if (service.srcLang == srcLanguage && service.dstlang == dstLanguage)
                {
                    serviceId = service.serviceId;
                    serviceType = service.serviceType;
                    break;
                }
            }
            return true;
        }
        #endregion
        #region common property

        #region private method
        public bool HandleQueryRequest_Basic()
        {
            return false;
        }

        /// <summary>
        /// Returns at once and does the work on a thread pool task whose result is not observed;
        /// only the "Property_Query" command is acted on, and other commands do nothing.
        /// </summary>
        public void ParseClientMessage(ClientMessage message)
        {
            if (message == null)
            {
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    if (message.Command == "Property_Query")
                    {
                        return OnQueryRequest();
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, "ParseClientMessage", "Exception: {0}", e.Message);
                    return false;
                }
                return false;
            });
        }

        #endregion

        #region protocol handling

        /// <summary>
        /// Wraps the current shared property in content named "Property_All" under the command
        /// "Property_QueryResult" and serializes it with Json.NET.
        /// </summary>
        private bool OnQueryRequest()
        {
            VoiceServiceProperty property = new VoiceServiceProperty();
            property.vsiProperty = _vsiProperty;

            ContentData content = new ContentData();
            content.Name = "Property_All";
            content.CommandResult = true;
            content.Content = property;

            ServiceMessage serviceMessage = new ServiceMessage();
            serviceMessage.Msg = "Property";
            serviceMessage.Command = "Property_QueryResult";
            serviceMessage.Content = content;

            string json = JsonConvert.SerializeObject(serviceMessage);
            return false;
        }
        #endregion

        #endregion

        #endregion
    }
}
