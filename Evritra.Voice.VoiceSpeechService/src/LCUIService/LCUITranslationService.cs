using System;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceEngine;

namespace Evritra.Voice.VoiceSpeechService.LCUIService
{
    /// <summary>
    /// The LCUI speech service: turns the engine's Translation_EngineStatus messages into the
    /// event arguments the view models read. Data holds the engine state (EngineTranslationStatus).
    /// </summary>
    class LCUITranslationService : ILCUIService
    {
        private readonly Action<ServiceTranslationEventArgs> _translationEvent;

        /// <summary>
        /// The callback must not be null; it runs synchronously once for each accepted message.
        /// </summary>
        public LCUITranslationService(Action<ServiceTranslationEventArgs> translationEvent)
        {
            _translationEvent = translationEvent;
        }

        public void ProcessTranslationMessage(ServiceMessage message)
        {
            // Only Translation_EngineStatus messages with TranslationStatusContent pass; a null
            // message, another command or other content is logged and dropped without raising the
            // event.
            if (message?.Command != "Translation_EngineStatus" || !(message.Content?.Content is TranslationStatusContent status))
            {
                Logger.Instance.Warn(nameof(LCUITranslationService), "ProcessTranslationMessage", "Ignored " + message?.Command);
                return;
            }

            // Data may be null, as with a bare status or error; then text, ids and times go out
            // null and both flags false.
            TranslationItem item = status.Data;
            _translationEvent(new ServiceTranslationEventArgs
            {
                Data = status.Status,
                ErrorCode = status.ErrorCode,
                ErrorMsg = status.ErrorMsg,
                SoundIntensity = status.Intensity,
                SourceText = item?.SourceText,
                TargetText = item?.TargetText,
                SourceLang = item?.SourceLang,
                TargetLang = item?.Targetlang,
                IsNewSentence = item?.IsNew ?? false,
                SentenceId = item?.SentenceId,
                SequenceID = item?.SequenceID,
                IsEnd = item?.IsEnd ?? false,
                CurrentTime = item?.CurrentTime,
                CurrentOffset = item?.CurrentOffset,
                DislodId = item?.DislodId,
                SpeakerId = item?.SpeakerId,
            });
        }
    }
}
