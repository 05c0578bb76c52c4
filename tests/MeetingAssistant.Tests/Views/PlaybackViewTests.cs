extern alias MeetingAssistantExe;

using System;
using System.IO;
using MeetingAssistantExe::Evritra.Voice.MeetingAssistant.Controls;
using NAudio.Wave;
using Xunit;

namespace MeetingAssistant.Tests.Views
{
    /// <summary>
    /// What the playback page's players rest on, below the windows: the speed stage every player
    /// plays through. SoundTouch's native library is not here, as on a machine without it.
    /// </summary>
    public class PlaybackViewTests
    {
        [Fact]
        public void OneTimesSpeedPlaysTheRecordingWithoutSoundTouch()
        {
            float[] samples = { 0.1f, -0.2f, 0.3f, -0.4f };
            var bytes = new byte[samples.Length * sizeof(float)];
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            var source = new RawSourceWaveStream(new MemoryStream(bytes), WaveFormat.CreateIeeeFloatWaveFormat(16000, 1)).ToSampleProvider();

            // As AudioPlayer.InitWaveOut builds it and sets the 1x speed of its picker.
            using (var speed = new VarispeedProvider(source, 100, new SoundTouchProfile(true, false)))
            {
                speed.PlaybackRate = 1f;
                var played = new float[samples.Length];
                Assert.Equal(samples.Length, speed.Read(played, 0, played.Length));
                Assert.Equal(samples, played);
            }
        }
    }
}
