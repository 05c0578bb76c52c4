/*
 * Connects SpeechServiceManager and VoiceEngineController in both directions. Client messages from
 * the manager go to HandleClientMessage, and engine text messages for translation go back to
 * ProcessTranslationMessage, whose TranslationEvent the test records. The constructor initialises
 * both singletons before subscribing. Dispose removes every handler and uninitialises the manager,
 * because the singletons outlive each test.
 */
using System;
using System.Collections.Generic;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceEngine;
using Evritra.Voice.VoiceSpeechService;
using Xunit;

namespace MeetingAssistant.Tests.VoiceEngine
{
    /// <summary>
    /// A translation request from the view models through SpeechServiceManager to the engine and its
    /// status back, wired as ViewModelManager wires the two (Instance_SendMessageToServiceEvent,
    /// HandleEngineMessage).
    /// </summary>
    [Collection("VoiceEngine")]
    public class SpeechServiceTests : IDisposable
    {
        /// <summary>
        /// Every translation status raised during the test, in the order raised.
        /// </summary>
        private readonly List<ServiceTranslationEventArgs> _received = new List<ServiceTranslationEventArgs>();

        public SpeechServiceTests()
        {
            // Both controllers are initialised before any handler is attached.
            VoiceRecognizeController.Instance.Initial();
            SpeechServiceManager.Instance.Initial();
            SpeechServiceManager.Instance.SendMessageToServiceEvent += ToEngine;
            SpeechServiceManager.Instance.TranslationEvent += Received;
            VoiceEngineController.Instance.EngineEvent += FromEngine;
        }

        public void Dispose()
        {
            SpeechServiceManager.Instance.SendMessageToServiceEvent -= ToEngine;
            SpeechServiceManager.Instance.TranslationEvent -= Received;
            VoiceEngineController.Instance.EngineEvent -= FromEngine;
            // The handlers are removed before UnInitial, so the next test's instance starts with
            // only its own subscriptions.
            SpeechServiceManager.Instance.UnInitial();
        }

        private void ToEngine(object sender, ClientMessage message)
        {
            VoiceEngineController.Instance.HandleClientMessage(message);
        }

        private void FromEngine(object sender, EngineEventArgs e)
        {
            // Only text messages whose Msg is Translation are passed back; every other engine
            // event is ignored.
            if (e.Type == EngineEventType.TextMessage && e.Args is ServiceMessage message && message.Msg == "Translation")
            {
                SpeechServiceManager.Instance.ProcessTranslationMessage(message, 0);
            }
        }

        private void Received(object sender, ServiceTranslationEventArgs e)
        {
            _received.Add(e);
        }

        [Fact]
        public void StartWithoutSpeechServerComesBackAsStartFailed()
        {
            SpeechServiceManager.Instance.StartTranslation(new TranslationRequestData
            {
                Source = InputSourceType.Mixing,
                FromLanguage = "chinese",
                ToLanguage = "english",
            });

            // The assertion runs straight after StartTranslation returns, so exactly one status
            // must already have made the whole round trip by then.
            var status = Assert.Single(_received);
            Assert.Equal("TRANSLATION_START_FAILED", status.ErrorCode);
        }
    }
}
