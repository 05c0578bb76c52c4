using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceSpeechService.LCUIService;

namespace Evritra.Voice.VoiceSpeechService
{
    /// <summary>
    /// Carries the view models' requests to the voice engine (SendMessageToServiceEvent, which
    /// ViewModelManager hands to VoiceEngineController) and the engine's status messages back to
    /// the view models (TranslationEvent), through the LCUI speech service.
    /// </summary>
    public class SpeechServiceManager
    {
        private const string ClassName = nameof(SpeechServiceManager);
        private static readonly object _sLock = new object();
        private static SpeechServiceManager _sInstance;

        private ILCUIService _lcuiService;

        public event EventHandler<ClientMessage> SendMessageToServiceEvent;

        /// <summary>
        /// Each engine status: a result, the start or stop, an error, an alarm or the intensity.
        /// </summary>
        public event EventHandler<ServiceTranslationEventArgs> TranslationEvent;

        public SpeechServiceType ServiceType { get; private set; } = SpeechServiceType.None;

        /// <summary>
        /// The languages the speech server offers, from the engine's configuration.
        /// </summary>
        public LanguagesConfigData LanguageCapabilityInfo { get; private set; }

        public List<KeyValuePair<string, string>> TranscribeField { get; private set; }

        private SpeechServiceManager()
        {
        }

        public static SpeechServiceManager Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new SpeechServiceManager();
                        }
                    }
                }
                return _sInstance;
            }
        }

        public void Initial()
        {
            Logger.Instance.Info(ClassName, "Initial", "Begin");
            _lcuiService = new LCUITranslationService(args => TranslationEvent?.Invoke(this, args));
            ServiceType = SpeechServiceType.LCUI;
        }

        public void UnInitial()
        {
            Logger.Instance.Info(ClassName, "UnInitial", "Begin");
            _lcuiService = null;
            ServiceType = SpeechServiceType.None;
        }

        public void StartTranslation(TranslationRequestData request)
        {
            SendMessageToService("Translation", "Translation_Start", request);
        }

        /// <summary>
        /// The engine stops and releases the session before this task ends.
        /// </summary>
        public Task StopTranslation()
        {
            return Task.Run(() => SendMessageToService("Translation", "Translation_Stop", null));
        }

        public void ProcessTranslationMessage(ServiceMessage message, int param)
        {
            _lcuiService?.ProcessTranslationMessage(message);
        }

        public void ProcessOtherMessage(ServiceMessage message, int param)
        {
            Logger.Instance.Info(ClassName, "ProcessOtherMessage", "Command=" + message?.Command);
        }

        public void UpdateVoiceToTextConfig(LanguagesConfigData config)
        {
            LanguageCapabilityInfo = config;
        }

        public void UpdateTranscribeFiled(List<KeyValuePair<string, string>> field)
        {
            TranscribeField = field;
        }

        private void SendMessageToService(string msg, string command, object content)
        {
            Logger.Instance.Info(ClassName, "SendMessageToService", "Command=" + command);
            SendMessageToServiceEvent?.Invoke(this, new ClientMessage
            {
                Msg = msg,
                Command = command,
                Content = new ContentData { Name = command, Content = content, ContentType = content?.GetType() }
            });
        }
    }
}
