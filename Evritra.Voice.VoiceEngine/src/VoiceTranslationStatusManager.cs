/*
 * Tracks the translation engine's status as a single shared instance and pushes each change to the
 * client. SetStatus maps a recognition event to the next status and builds a
 * TranslationStatusContent for it. That content is wrapped in a ServiceMessage with Msg
 * "Translation" and Command "Translation_EngineStatus" and sent through
 * VoiceEngineController.SendMessageToClient. SetSoundIntensity sends level updates in the same
 * envelope without changing the status. It sends them only while the stored status and the
 * low-balance flag from the last alarm show the engine as live.
 */
using Evritra.Voice.Common;
using System;

namespace Evritra.Voice.VoiceEngine
{
    class VoiceTranslationStatusManager
    {
        private static String ClassName = typeof(VoiceTranslationStatusManager).Name;
        private static object _sLock = new object();
        /// <summary>
        /// instance of engine controller.
        /// </summary>
        private static VoiceTranslationStatusManager _sInstance;
        /// <summary>
        /// Starts as Stopped, so data events that arrive before the first start are rejected.
        /// </summary>
        public EngineTranslationStatus CurrentStatus { get; private set; } = EngineTranslationStatus.Stopped;
        /// <summary>
        /// Written by each alarm event and read by SetSoundIntensity to allow level updates during
        /// a low-balance alarm.
        /// </summary>
        public bool lowBalance = false;

        /// <summary>
        /// Private constructor
        /// </summary>
        private VoiceTranslationStatusManager()
        {
        }

        /// <summary>
        /// Get instance of VSI translation status manager object..
        /// </summary>
        public static VoiceTranslationStatusManager Instance
        {
            get
            {
                // Same double-checked creation as the controller: lock-free once built, and the
                // inner check prevents a second instance.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new VoiceTranslationStatusManager();
                        }
                    }
                }

                return _sInstance;
            }
        }

        /// <summary>
        /// Returns true when a status message was sent and false when the event was rejected. The
        /// message argument is used only for data events, while errormsg and errorCode are copied
        /// for start, stop, error and alarm.
        /// </summary>
        public bool SetStatus(RecognizeEventType recognizeEventType, string message, string errormsg = null, string errorCode = null)
        {
            TranslationStatusContent trsc = null;
            switch (recognizeEventType)
            {
                case RecognizeEventType.transcribe_start:
                    // stopped=>running
                    Logger.Instance.Info(ClassName, "SetStatus", "CurrentStatus={0}, RecognizeEventType={1}", CurrentStatus.ToString(), recognizeEventType.ToString());
                    // Start does not check the prior status, so it moves any state to Running.
                    this.CurrentStatus = EngineTranslationStatus.Running;
                    trsc = new TranslationStatusContent()
                    {
                        Status = CurrentStatus,
                        ErrorMsg = errormsg,
                        ErrorCode = errorCode
                    };
                    break;
                case RecognizeEventType.transcribe_data:
                    // running/transcribing/alarm=>transcribing
                    Logger.Instance.Debug(ClassName, "SetStatus", "CurrentStatus={0}, RecognizeEventType={1}", CurrentStatus.ToString(), recognizeEventType.ToString());
                    // check te current status
                    if(CurrentStatus == EngineTranslationStatus.Stopped)
                    {
                        // Data while Stopped changes nothing, sends nothing and returns false.
                        // Running, Transcribing and Alarm all move to Transcribing.
                        return false;
                    }
                    CurrentStatus = EngineTranslationStatus.Transcribing;
                    // Converts the raw recognition text into a translation item; data content
                    // carries no error fields.
                    var translationItem = TranslateParser.Instance.ParseResult(message);
                    trsc = new TranslationStatusContent()
                    {
                        Status = CurrentStatus,
                        Data = translationItem
                    };
                    break;
                case RecognizeEventType.transcribe_stop:
                    // stop
                    Logger.Instance.Info(ClassName, "SetStatus", "CurrentStatus={0}, RecognizeEventType={1}", CurrentStatus.ToString(), recognizeEventType.ToString());
                    // Stop and error both end in Stopped with the caller's error text and code;
                    // they differ only by case.
                    this.CurrentStatus = EngineTranslationStatus.Stopped;
                    trsc = new TranslationStatusContent()
                    {
                        Status = CurrentStatus,
                        ErrorMsg = errormsg,
                        ErrorCode = errorCode
                    };
                    break;
                case RecognizeEventType.transcribe_error:
                    // any=>stopped
                    Logger.Instance.Info(ClassName, "SetStatus", "CurrentStatus={0}, RecognizeEventType={1}", CurrentStatus.ToString(), recognizeEventType.ToString());
                    this.CurrentStatus = EngineTranslationStatus.Stopped;
                    trsc = new TranslationStatusContent()
                    {
                        Status = CurrentStatus,
                        ErrorMsg = errormsg,
                        ErrorCode = errorCode
                    };
                    break;
                case RecognizeEventType.transcribe_alarm:
                    // running/transcribing=>alarm
                    Logger.Instance.Info(ClassName, "SetStatus", "CurrentStatus={0}, RecognizeEventType={1}", CurrentStatus.ToString(), recognizeEventType.ToString());
                    // Only the exact text "LOW_WATER_BALANCE" sets the flag; any other alarm text
                    // clears it, which stops intensity updates while in Alarm.
                    if (errormsg == "LOW_WATER_BALANCE")
                    {
                        lowBalance = true;
                    }
                    else
                    {
                        lowBalance = false;
                    }
                    // There is no check of the current status, so an alarm moves any state to
                    // Alarm.
                    CurrentStatus = EngineTranslationStatus.Alarm;
                    trsc = new TranslationStatusContent()
                    {
                        Status = CurrentStatus,
                        ErrorMsg = errormsg,
                        ErrorCode = errorCode
                    };
                    break;
                default:
                    Logger.Instance.Info(ClassName, "SetStatus", "CurrentStatus={0}, RecognizeEventType={1}", CurrentStatus.ToString(), recognizeEventType.ToString());
                    // Unhandled event types are logged, leave the status unchanged and send
                    // nothing.
                    return false;
            }

            // Uses the same name and command as the intensity messages, so the client reads both
            // from one channel.
            var content = new ContentData()
            {
                Name = "Translation_EngineStatus",
                Content = trsc,
                ContentType = typeof(TranslationStatusContent)
            };
            var info = new ServiceMessage()
            {
                Msg = "Translation",
                Command = "Translation_EngineStatus",
                Content = content
            };

            // Delivery is synchronous through the controller's EngineEvent; the debug line runs
            // after every handler returns.
            VoiceEngineController.Instance.SendMessageToClient(info);
            Logger.Instance.Debug(ClassName, "SetStatus", "SendMessage complete: {0}", info);
            return true;
        }

        // Use intensity to check engine status
        public void SetSoundIntensity(int value)
        {
            // may alive only when running/transcribing, or alarm on low balance

            if (CurrentStatus == EngineTranslationStatus.Running
                || CurrentStatus == EngineTranslationStatus.Transcribing
                || (CurrentStatus == EngineTranslationStatus.Alarm && lowBalance))
            {
                // Intensity is only a message status and CurrentStatus is left as it was. For
                // example, Alarm with the flag set sends the level, while Alarm with the flag
                // cleared, or Stopped, sends nothing.
                var trsc = new TranslationStatusContent()
                {
                    Status = EngineTranslationStatus.Intensity,
                    Intensity = value
                };
                var content = new ContentData()
                {
                    Name = "Translation_EngineStatus",
                    Content = trsc,
                    ContentType = typeof(TranslationStatusContent)
                };
                var info = new ServiceMessage()
                {
                    Msg = "Translation",
                    Command = "Translation_EngineStatus",
                    Content = content
                };

                VoiceEngineController.Instance.SendMessageToClient(info);
            }
            return;
        }
    }
}
