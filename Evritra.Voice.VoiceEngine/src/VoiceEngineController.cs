/*
 * Runs the voice engine's lifecycle as one process-wide instance and routes traffic between client
 * messages and the recognition controller. Initial records the entry assembly's version. It then
 * either starts a background task that waits for connectivity and initializes
 * VoiceRecognizeController, or marks the engine disabled. Unintial wakes that task so it stops
 * waiting, then clears the progress state. Progress is kept in four manual-reset events, and
 * SetVSIEngineSignal leaves exactly one of them set. Incoming client messages are dispatched by
 * Msg and Command to start or stop transcription, while status, property and text messages go out
 * through the EngineEvent event.
 */
using Evritra.Voice.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;

namespace Evritra.Voice.VoiceEngine
{
    /// <summary>
    /// VSI engine controller calss, control the VSI engine in this class.
    /// </summary>
    public class VoiceEngineController
    {
        /// <summary>
        /// lvaconfig
        /// </summary>
        private const string PRODUCT_CONF_URL = "https://cuiapi.example/fusionservice/lvaconfig/v1.0/download";
        private const string PRODUCT_CONF_PVT_URL = "https://pvtcuiapi.example/fusionservice/lvaconfig/v1.0/download";

        private const string CERT_SYMBOL_URL = "https://filedownload.example/dtsw/LVA/CertSymbol.xml";

        /// <summary>
        /// Used as the source tag on every log line this class writes.
        /// </summary>
        private static readonly string ClassName = "VoiceEngineController";
        /// <summary>
        /// lock object
        /// </summary>
        private static readonly object _sLock = new object();
        /// <summary>
        /// instance of engine controller.
        /// </summary>
        private static VoiceEngineController _sInstance;
        private static object _sQueryApplyProductComponents = new object();

        /// <summary>
        /// Auto hub is enabled.
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// The flag for start VSI Engine, 0, vsi is disabled; 1, network is abnormal; 2, initial VSI; 3, vSI finish.
        /// </summary>
        private ManualResetEvent[] _vsiEngineSignal;

        /// <summary>
        /// The event for engine is ready.
        /// </summary>
        public event EventHandler<EngineEventArgs> EngineEvent;

        /// <summary>
        /// init server type
        /// </summary>
        private string _serverType = "prd";

        /// <summary>
        /// Manual reset event for check net
        /// </summary>
        private ManualResetEvent _checkNetEvent = new ManualResetEvent(false);

        /// <summary>
        /// Private constructor
        /// </summary>
        private VoiceEngineController()
        {
        }

        /// <summary>
        /// Get instance of VSI engine controller object..
        /// </summary>
        public static VoiceEngineController Instance
        {
            get
            {
                // The outer check avoids taking the lock once the instance exists. The inner check
                // stops two threads that both saw null from each creating a controller.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new VoiceEngineController();
                        }
                    }
                }

                return _sInstance;
            }
        }

        /// <summary>
        /// Initial the hub engine.
        /// </summary>
        /// <param name="isEnable">is enabled.</param>
        /// <returns>flag of success</returns>
        public bool Initial(bool isEnable)
        {
            Logger.Instance.Info(ClassName, "Initial",
                $"Begin. Enable={isEnable}, ServiceType={HttpRequestAgent.ServerType}.");

            // create server config manager
            this.IsEnabled = isEnable;

            var assembly = Assembly.GetEntryAssembly();
            Version ver = assembly.GetName().Version;
            string currversion = $"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}";
            var lastVersion = ClientConfigManager.Instance.Read("product", "version");
            if (lastVersion == null || currversion != lastVersion)
            {
                ClientConfigManager.Instance.Write("product", "version", currversion);
            }

            // The enabled path returns quickly because startup runs on a background task. The
            // disabled path only sets state 0 and never initializes VoiceRecognizeController.
            if (this.IsEnabled)
            {
                this.TryToStartVSIEngine();
            }
            else
            {
                this.SetVSIEngineSignal(0);
            }

            Logger.Instance.Info(ClassName, "Initial", "End.");
            // Always true; whether startup succeeded shows only through the signal states and the
            // log.
            return true;
        }

        /// <summary>
        /// Uninitial the engine.
        /// </summary>
        public void Unintial()
        {
            Logger.Instance.Info(ClassName, "Unintial", "begin");
            // Setting this event wakes the startup task if it is inside its 20-second wait, so it
            // returns without initializing the recognizer.
            this._checkNetEvent.Set();
            // Clears every state so none reads as current after shutdown; creates the array if it
            // was never built.
            this.ResetAllVSIEngineSignal();
            VoiceRecognizeController.Instance.Unintial();
            Logger.Instance.Info(ClassName, "Unintial", "end");
        }

        /// <summary>
        /// Session status changed.
        /// </summary>
        public async void OnSessionChange(SessionChangeReason reason)
        {
            Logger.Instance.Info(ClassName, "OnSessionChange", "SessionChangeReason={0}", reason);

            switch (reason)
            {
                case SessionChangeReason.SessionUnlock:
                    // Only an unlock does any work: availability is re-checked with true passed
                    // in, and the result is only logged. Every other reason falls through to
                    // break.
                    var vsiAvailable = await VoiceRecognizeController.Instance.IsVsiAvailable(true);
                    Logger.Instance.Info(ClassName, "OnSessionChange", $"ActivateClient on SessionUnlock, VSI available={vsiAvailable}");
                    break;
                case SessionChangeReason.ConsoleDisconnect:
                    break;
                case SessionChangeReason.RemoteConnect:
                    break;
                case SessionChangeReason.RemoteDisconnect:
                    break;
                case SessionChangeReason.SessionLogon:
                    break;
                case SessionChangeReason.SessionLogoff:
                    break;
                case SessionChangeReason.SessionLock:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reset all vsi engine event.
        /// </summary>
        private void ResetAllVSIEngineSignal()
        {
            // Builds the array lazily with four unset events and returns early, since fresh events
            // need no reset.
            if (this._vsiEngineSignal == null)
            {
                this._vsiEngineSignal = new ManualResetEvent[]
                {
                    new ManualResetEvent(false),
                    new ManualResetEvent(false),
                    new ManualResetEvent(false),
                    new ManualResetEvent(false)
                };
                return;
            }

            for (int i = 0; i < this._vsiEngineSignal.Length; i++)
            {
                this._vsiEngineSignal[i].Reset();
            }
        }

        /// <summary>
        /// set the VSI status control flag.
        /// </summary>
        /// <param name="index">Index of signal to set.</param>
        /// <returns>Flag of success.</returns>
        private bool SetVSIEngineSignal(int index)
        {
            if (this._vsiEngineSignal == null)
            {
                // Lets a caller set a state even before the array exists.
                ResetAllVSIEngineSignal();
            }

            // An out-of-range index returns false and leaves the current state untouched.
            if (index < 0 || index >= this._vsiEngineSignal.Length)
            {
                return false;
            }

            // Resetting all events before setting one keeps a single current state. For example,
            // SetVSIEngineSignal(2) after state 1 leaves only index 2 set.
            for (int i = 0; i < this._vsiEngineSignal.Length; i++)
            {
                this._vsiEngineSignal[i].Reset();
            }

            this._vsiEngineSignal[index].Set();
            return true;
        }

        /// <summary>
        /// Try to start the VSI Engine.
        /// </summary>
        private void TryToStartVSIEngine()
        {
            Logger.Instance.Info(ClassName, "TryToStartVSIEngine", "Begin task. cuiserver =" + _serverType + ".");
            // The reset is needed so that a Set left over from an earlier Unintial does not make
            // the first wait return at once and skip initialization.
            this._checkNetEvent.Reset();
            // The task is created and then started, so it runs on the thread pool and this method
            // returns immediately.
            Task task = new Task(() =>
            {
                // Makes up to three connectivity checks. Each failed check sets state 1 and waits
                // up to 20 seconds, and a signaled wait ends the task. If all three fail, about 60
                // seconds pass and initialization proceeds anyway, because nothing after the loop
                // re-checks the network.
                for (int i = 0; i < 3; i++)
                {
                    if (WindowHelper.IsInternetConnected())
                    {
                        break;
                    }

                    this.SetVSIEngineSignal(1);
                    if (this._checkNetEvent.WaitOne(20 * 1000))
                    {
                        return;
                    }

                    Logger.Instance.Info(ClassName, "TryToStartVSIEngine", "wait internet connection");
                }
                // State 2 holds while Initial runs synchronously on this task thread, and state 3
                // is set once it returns.
                this.SetVSIEngineSignal(2);
                VoiceRecognizeController.Instance.Initial(this.IsEnabled);

                // Show vsi service status after initial done;
                this.SetVSIEngineSignal(3);
                Logger.Instance.Info(ClassName, "TryToStartVSIEngine", "Task end.");
            });

            task.Start();
        }


        /// <summary>
        /// Load and update the certificate symbol.
        /// </summary>
        internal void LoadCertSymbol()
        {
            try
            {
                List<string> certSymbol = new List<string>();

                XmlDocument document;
                // Keeping whitespace exactly as loaded matters because XML signature checks
                // compare the document as signed.
                document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                // Fetches the file synchronously from the fixed address; network and parse
                // failures go to the catch.
                document.Load(CERT_SYMBOL_URL);

                var validator = new CertificateValidation.XMLFileValidator();
                // The contents are used only when the validator reports Trusted. Any other status
                // logs an error and leaves HttpRequestAgent.CertSymbols as it was.
                if (validator.GetTrustStatus(document) == CertificateValidation.TrustStatus.Trusted)
                {
                    //the file is signed
                    XmlNode xmlNode = document.DocumentElement.SelectSingleNode("/CertSymbol");

                    // The absolute path requires the root element to be named CertSymbol. Only its
                    // direct ThumbPrint children with non-empty text are kept, so a root holding
                    // two filled ThumbPrint nodes and one empty one yields 2 entries.
                    if (xmlNode != null)
                    {
                        XmlNodeList nodes = xmlNode.ChildNodes;

                        foreach (XmlNode n in nodes)
                        {
                            if (n.Name == "ThumbPrint")
                            {
                                if (n.InnerText?.Length > 0)
                                {
                                    certSymbol.Add(n.InnerText);
                                }
                            }
                        }
                    }

                    Logger.Instance.Info(ClassName, "LoadCertSymbol",
                        $"get cert symbol buffer {certSymbol.Count}");

                    // The shared list is replaced only when at least one thumbprint was found, so
                    // a trusted file with none keeps the previous list.
                    if (certSymbol.Count() > 0)
                    {
                        Logger.Instance.Info(ClassName, "LoadCertSymbol",
                            $"UpdateCertSymbol return {certSymbol.Count()}");
                        HttpRequestAgent.CertSymbols = certSymbol;
                    }
                }
                else
                {
                    Logger.Instance.Error(ClassName, "LoadCertSymbol", "return for the certsymbol.xml file is not signed.");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged only as warnings; the caller sees no exception and the
                // previous thumbprint list stays in place.
                Logger.Instance.Warn(ClassName, "LoadCertSymbol", ex.Message);
            }
        }

        /// <summary>
        /// Login and update commands refresh the recognizer's ID status only when data is present
        /// and has a non-empty token. Logout refreshes unconditionally, and any other command is
        /// ignored.
        /// </summary>
        public void HandleEvritraIDChangedEvent(EvritraIDData data, string command)
        {
            switch (command)
            {
                case "EvritraID_Login":
                case "EvritraID_Update":
                    if (data != null && !String.IsNullOrEmpty(data.Token))
                    {
                        Logger.Instance.Info(ClassName, "HandleEvritraIDChangedEvent", "lenovoid - {0}: id is {1}", command, data.EvritraID);
                        VoiceRecognizeController.Instance.UpdateEvritraIdStatus();
                    }
                    else
                    {
                        Logger.Instance.Info(ClassName, "HandleEvritraIDChangedEvent", "lenovoid - {0} failed", command);
                    }
                    break;
                case "EvritraID_Logout":
                    VoiceRecognizeController.Instance.UpdateEvritraIdStatus();
                    break;
            }
            return;
        }

        /// <summary>
        /// Passes the property to EngineEvent subscribers as a VsiInitial event; with no
        /// subscribers, nothing happens.
        /// </summary>
        public void UpdatePropertyEvent(VsiProperty vsiProperty)
        {
            EngineEvent?.Invoke(this, new EngineEventArgs()
            {
                Type = EngineEventType.VsiInitial,
                Args = vsiProperty
            });
        }

        /// <summary>
        /// Dispatches on Msg. An unknown Msg is dropped silently, whereas an unknown Command inside
        /// a handler is logged as an error.
        /// </summary>
        public void HandleClientMessage(ClientMessage message)
        {
            if (message is null)
            {
                Logger.Instance.Error(ClassName, "HandleClientMessage", "Failed, message is null.");
                return;
            }
            switch (message.Msg)
            {
                case "Translation":
                    OnTranslationEvent(message);
                    break;
                case "Others":
                    OnOthersEvent(message);
                    break;
                default:
                    break;
            }
        }

        private void OnTranslationEvent(ClientMessage message)
        {
            Logger.Instance.Info(ClassName, "OnTranslationEvent", "Command=" + message?.Command);
            if (message is null)
            {
                Logger.Instance.Error(ClassName, "OnTranslationEvent", "Failed, message is null.");
                return;
            }

            switch (message.Command)
            {
                case "Translation_Start":
                    // If the payload is missing or not a TranslationRequestData, the start command
                    // does nothing beyond the entry log.
                    if (message.Content?.Content is TranslationRequestData requestdata)
                    {
                        // TranscribeStart reports success as a bool; a true result is only logged.
                        if (VoiceRecognizeController.Instance.TranscribeStart(requestdata.Source,
                           requestdata.FromLanguage,
                           requestdata.ToLanguage,
                           requestdata.SaveingPathName,
                           requestdata.Duration,
                           requestdata.CaptureDeviceName,
                           requestdata.RenderDeviceName))
                        {
                            Logger.Instance.Info(ClassName, "OnTranslationEvent", "translation, command={0}, inputSource={1}, from={2}, to={3}",
                                message.Command,
                                requestdata.Source.ToString(),
                                requestdata.FromLanguage.ToString(),
                                requestdata.ToLanguage.ToString());
                        }
                        else
                        {
                            Logger.Instance.Error(ClassName, "OnTranslationEvent", "translation start failed, command={0}, inputSource={1}, from={2}, to={3}",
                                message.Command,
                                requestdata.Source.ToString(),
                                requestdata.FromLanguage.ToString(),
                                requestdata.ToLanguage.ToString());
                            string code = "TRANSLATION_START_FAILED";
                            // The failure is reported through the start event. SetStatus therefore
                            // records Running and sends that status to the client together with
                            // the failure code.
                            VoiceTranslationStatusManager.Instance.SetStatus(RecognizeEventType.transcribe_start, null, "", code);
                        }
                    }
                    break;
                case "Translation_Stop":
                    // A failed stop goes through the stop event, which records Stopped and sends
                    // the failure code. A successful stop is only logged, and no status message is
                    // sent from here.
                    if(!VoiceRecognizeController.Instance.TranscribeStop())
                    {
                        Logger.Instance.Error(ClassName, "OnTranslationEvent", "End, translation stop failed, command={0}",
                                message.Command);
                        string code = "TRANSLATION_STOP_FAILED";
                        VoiceTranslationStatusManager.Instance.SetStatus(RecognizeEventType.transcribe_stop, null, "", code);
                    }
                    else
                    {
                        Logger.Instance.Info(ClassName, "OnTranslationEvent", "End, translation, command={0}",
                                message.Command);
                    }
                    break;
                default:
                    Logger.Instance.Error(ClassName, "OnTranslationEvent", "The command (" + message.Command + ") is not supported");
                    break;
            }
        }

        private void OnOthersEvent(ClientMessage message)
        {
            Logger.Instance.Info(ClassName, "OnOthersEvent", "Command=" + message?.Command);
            if (message is null)
            {
                Logger.Instance.Error(ClassName, "OnOthersEvent", "Failed, message is null.");
                return;
            }

            switch (message.Command)
            {
                // Recognized but does nothing, so it does not reach the unsupported-command error.
                case "SetAudioDeviceInUse":
                    break;
                default:
                    Logger.Instance.Error(ClassName, "OnOthersEvent", "The command (" + message.Command + ") is not supported");
                    break;
            }
        }

        /// <summary>
        /// The single outgoing path to the client; every status message from
        /// VoiceTranslationStatusManager is raised through this event on the caller's thread.
        /// </summary>
        public void SendMessageToClient(ServiceMessage message)
        {
            EngineEvent?.Invoke(this, new EngineEventArgs()
            {
                Type = EngineEventType.TextMessage,
                Args = message
            }); ;
        }
    }
}
