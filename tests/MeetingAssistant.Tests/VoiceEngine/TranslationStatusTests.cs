/*
 * Raises VsiClient's session events directly and records the translation status messages that
 * VoiceEngineController passes on. The constructor initialises VoiceRecognizeController, which
 * subscribes OnVsiEvent. It then reads the private VsiEvent delegate by reflection, so the test
 * invokes exactly what VsiClient would. Start, data, stop and error are traced to the Running,
 * Transcribing and Stopped statuses, and a result after stop is dropped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceEngine;
using Xunit;

namespace MeetingAssistant.Tests.VoiceEngine
{
    /// <summary>
    /// The status messages the engine sends to the view models while VsiClient raises its session
    /// events, which VoiceRecognizeController.Initial subscribes OnVsiEvent to.
    /// </summary>
    [Collection("VoiceEngine")]
    public class TranslationStatusTests : IDisposable
    {
        private readonly List<TranslationStatusContent> _sent = new List<TranslationStatusContent>();
        /// <summary>
        /// Holds the delegate as it was after Initial; delegates are immutable, so handlers
        /// attached to VsiEvent later are not in it.
        /// </summary>
        private readonly VsiEventHandle _raise;

        public TranslationStatusTests()
        {
            VoiceRecognizeController.Instance.Initial();
            VoiceEngineController.Instance.EngineEvent += OnEngineEvent;
            _raise = (VsiEventHandle)typeof(VsiClient).GetField("VsiEvent", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(VsiClient.Instance);
        }

        public void Dispose()
        {
            VoiceEngineController.Instance.EngineEvent -= OnEngineEvent;
        }

        private void OnEngineEvent(object sender, EngineEventArgs e)
        {
            // Only engine status commands are collected. The cast expects their content to be a
            // TranslationStatusContent.
            if (e.Type == EngineEventType.TextMessage && e.Args is ServiceMessage message && message.Command == "Translation_EngineStatus")
            {
                _sent.Add((TranslationStatusContent)message.Content.Content);
            }
        }

        [Fact]
        public void StartDataStopAreSentAsRunningTranscribingStopped()
        {
            // start gives Running, the finished result gives Transcribing with the parsed item,
            // and stop gives Stopped.
            _raise(RecognizeEventType.transcribe_start, null, 1);
            _raise(RecognizeEventType.transcribe_data, "{\"channelId\":1,\"sentenceId\":\"s51\",\"seq\":\"1\",\"finished\":true,\"source\":{\"text\":\"开会\"}}", 0);
            _raise(RecognizeEventType.transcribe_stop, null, 0);

            Assert.Equal(new[] { EngineTranslationStatus.Running, EngineTranslationStatus.Transcribing, EngineTranslationStatus.Stopped },
                _sent.ConvertAll(s => s.Status).ToArray());
            Assert.Equal("开会", _sent[1].Data.SourceText);
            // The item's sentence id is s51 with channel 1 appended.
            Assert.Equal("s511", _sent[1].Data.SentenceId);
            Assert.Equal(EngineTranslationStatus.Stopped, VoiceTranslationStatusManager.Instance.CurrentStatus);
        }

        [Fact]
        public void ResultAfterStopIsDroppedAndServerCauseEndsAsError()
        {
            // The first stop puts the engine into a known state and is itself reported as Stopped.
            _raise(RecognizeEventType.transcribe_stop, null, 0);
            _raise(RecognizeEventType.transcribe_data, "{\"sentenceId\":\"s52\",\"source\":{\"text\":\"迟到\"}}", 0);
            _raise(RecognizeEventType.transcribe_start, null, 1);
            _raise(RecognizeEventType.transcribe_error, "NO_BALANCE", 0);

            // The late result for s52 adds nothing between Stopped and Running. The error after
            // start is reported as Stopped, with the server's cause as ErrorMsg.
            Assert.Equal(new[] { EngineTranslationStatus.Stopped, EngineTranslationStatus.Running, EngineTranslationStatus.Stopped },
                _sent.ConvertAll(s => s.Status).ToArray());
            Assert.Equal("NO_BALANCE", _sent[2].ErrorMsg);
        }
    }
}
