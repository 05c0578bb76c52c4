/*
 * Tests VoiceWavReader.WavFileSplit, which writes a stereo recording's left channel to one mono
 * file and its right to another and returns false on failure. StereoWav builds input in the
 * recorder's 46-byte layout. AssertMono parses an output field by field and checks every sample
 * and that nothing follows. Each instance works in its own temp folder, removed in Dispose. The
 * VoiceEngine collection keeps xUnit from running this class alongside other classes in that
 * collection.
 */
using System;
using System.IO;
using Evritra.Voice.VoiceEngine;
using Xunit;

namespace MeetingAssistant.Tests.VoiceEngine
{
    /// <summary>
    /// Splitting a recording (16-bit stereo, 46-byte header as the recorder writes it) into the
    /// local and remote mono files that the offline transcription uploads.
    /// </summary>
    [Collection("VoiceEngine")]
    public class VoiceWavReaderTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "wavsplit-" + Guid.NewGuid().ToString("N"));

        public VoiceWavReaderTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A two-channel 16 kHz 16-bit WAV with the 46-byte header the native recorder writes;
        /// left and right hold the same number of samples.
        /// </summary>
        internal static byte[] StereoWav(short[] left, short[] right)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // Four bytes per frame, two 16-bit samples, e.g. 4 frames give 16 data bytes.
            int dataSize = left.Length * 4;
            writer.Write(new[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F' });
            // RIFF size is the file length minus 8: 4 for WAVE, 8 + 18 for fmt, 8 for the data
            // header, so 38 plus the data.
            writer.Write(38 + dataSize);
            writer.Write(new[] { (byte)'W', (byte)'A', (byte)'V', (byte)'E', (byte)'f', (byte)'m', (byte)'t', (byte)' ' });
            // An 18-byte fmt chunk, two bytes longer than plain PCM's 16, which makes the header
            // 46 bytes instead of 44.
            writer.Write(18);
            writer.Write((short)1);
            writer.Write((short)2);
            writer.Write(16000);
            // 16000 samples × 2 channels × 2 bytes per second; block align 4 follows.
            writer.Write(64000);
            writer.Write((short)4);
            writer.Write((short)16);
            // Zero extra-size field filling the last two bytes of the 18-byte chunk.
            writer.Write((short)0);
            writer.Write(new[] { (byte)'d', (byte)'a', (byte)'t', (byte)'a' });
            writer.Write(dataSize);
            // Interleaved left then right within each frame.
            for (int i = 0; i < left.Length; i++)
            {
                writer.Write(left[i]);
                writer.Write(right[i]);
            }
            return stream.ToArray();
        }

        private static void AssertMono(byte[] file, short[] samples)
        {
            var reader = new BinaryReader(new MemoryStream(file));
            Assert.Equal("RIFF", new string(reader.ReadChars(4)));
            // Mono stores 2 bytes per sample, so RIFF size is 38 + 2n, e.g. 4 samples give 46.
            Assert.Equal(38 + samples.Length * 2, reader.ReadInt32());
            // Skips WAVE, "fmt " and the chunk size.
            reader.ReadBytes(12);
            Assert.Equal(1, reader.ReadInt16());
            Assert.Equal(1, reader.ReadInt16());
            Assert.Equal(16000, reader.ReadInt32());
            // 16000 × 1 channel × 2 bytes.
            Assert.Equal(32000, reader.ReadInt32());
            Assert.Equal(2, reader.ReadInt16());
            Assert.Equal(16, reader.ReadInt16());
            reader.ReadInt16();
            Assert.Equal("data", new string(reader.ReadChars(4)));
            Assert.Equal(samples.Length * 2, reader.ReadInt32());
            for (int i = 0; i < samples.Length; i++)
            {
                Assert.Equal(samples[i], reader.ReadInt16());
            }
            // Fails if any bytes follow the last sample.
            Assert.Equal(file.Length, reader.BaseStream.Position);
        }

        [Fact]
        public void StereoRecordingSplitsIntoLeftAndRightMonoFiles()
        {
            // Both short extremes must come through with sign and value intact.
            short[] left = { 1, -2, 300, short.MaxValue };
            short[] right = { -1, 2, -300, short.MinValue };
            string recording = Path.Combine(_folder, "meeting.wav");
            File.WriteAllBytes(recording, StereoWav(left, right));

            bool done = VoiceWavReader.WavFileSplit(recording, Path.Combine(_folder, "local.wav"), Path.Combine(_folder, "remote.wav"));

            Assert.True(done);
            AssertMono(File.ReadAllBytes(Path.Combine(_folder, "local.wav")), left);
            AssertMono(File.ReadAllBytes(Path.Combine(_folder, "remote.wav")), right);
        }

        [Fact]
        public void TwoRecordingsSplitAtOnceKeepTheirOwnHeadersAndSamples()
        {
            // Index values stay within short, so each sample shows where it came from; the second
            // file's other length and constant value expose any mixing between the two concurrent
            // splits.
            short[] left = new short[20000], right = new short[20000], other = new short[30000];
            for (int i = 0; i < left.Length; i++)
            {
                left[i] = (short)i;
                right[i] = (short)-i;
            }
            for (int i = 0; i < other.Length; i++)
            {
                other[i] = 7;
            }
            File.WriteAllBytes(Path.Combine(_folder, "a.wav"), StereoWav(left, right));
            File.WriteAllBytes(Path.Combine(_folder, "b.wav"), StereoWav(other, other));

            // Both splits run at once on the thread pool.
            var first = System.Threading.Tasks.Task.Run(() => VoiceWavReader.WavFileSplit(Path.Combine(_folder, "a.wav"), Path.Combine(_folder, "a-local.wav"), Path.Combine(_folder, "a-remote.wav")));
            var second = System.Threading.Tasks.Task.Run(() => VoiceWavReader.WavFileSplit(Path.Combine(_folder, "b.wav"), Path.Combine(_folder, "b-local.wav"), Path.Combine(_folder, "b-remote.wav")));

            // Result blocks until each split has finished.
            Assert.True(first.Result && second.Result);
            AssertMono(File.ReadAllBytes(Path.Combine(_folder, "a-local.wav")), left);
            AssertMono(File.ReadAllBytes(Path.Combine(_folder, "a-remote.wav")), right);
            AssertMono(File.ReadAllBytes(Path.Combine(_folder, "b-local.wav")), other);
        }

        [Fact]
        public void SplitFailsWhenAnOutputExistsAndLeavesTheOtherOutputFree()
        {
            string recording = Path.Combine(_folder, "meeting.wav");
            File.WriteAllBytes(recording, StereoWav(new short[] { 1 }, new short[] { 2 }));
            // An existing remote output makes the split fail.
            File.WriteAllBytes(Path.Combine(_folder, "remote.wav"), new byte[0]);

            Assert.False(VoiceWavReader.WavFileSplit(recording, Path.Combine(_folder, "local.wav"), Path.Combine(_folder, "remote.wav")));
            // FileMode.Open needs local.wav to exist, and FileShare.None throws if any handle on
            // it is still open.
            using (new FileStream(Path.Combine(_folder, "local.wav"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
        }

        [Fact]
        public void SplitFailsWhenRecordingIsMissing()
        {
            // A missing recording gives false rather than an exception.
            Assert.False(VoiceWavReader.WavFileSplit(Path.Combine(_folder, "none.wav"), Path.Combine(_folder, "l.wav"), Path.Combine(_folder, "r.wav")));
        }
    }
}
