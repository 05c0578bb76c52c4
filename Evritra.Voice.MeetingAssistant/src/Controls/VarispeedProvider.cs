using System;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// Plays a sample source at PlaybackRate through SoundTouch's native library (SoundTouch_x64.dll,
    /// on the program's DLL allowlist). At rate 1 the source passes through unchanged, and SoundTouch
    /// is first called when another rate is set.
    /// </summary>
    public class VarispeedProvider : ISampleProvider, IDisposable
    {
        private const string SoundTouchDll = "SoundTouch_x64.dll";

        private readonly ISampleProvider _source;
        private readonly SoundTouchProfile _profile;
        private readonly float[] _sourceBuffer;
        private readonly int _channels;
        private IntPtr _handle;
        private float _playbackRate = 1.0f;
        /// <summary>
        /// Set once the source returns nothing and SoundTouch has been flushed. It is cleared on
        /// every rate change.
        /// </summary>
        private bool _sourceEnded;

        public VarispeedProvider(ISampleProvider source, int readDurationMs, SoundTouchProfile profile)
        {
            _source = source;
            _profile = profile;
            _channels = source.WaveFormat.Channels;
            // Holds readDurationMs of interleaved samples. Example: 48000 Hz, 2 channels and 100
            // ms give 9600 floats. The product is an int, so at 48000 Hz stereo a duration above
            // 22369 ms overflows before the divide.
            _sourceBuffer = new float[source.WaveFormat.SampleRate * _channels * readDurationMs / 1000];
        }

        public WaveFormat WaveFormat => _source.WaveFormat;

        /// <summary>
        /// 1 is normal speed. A change drops what SoundTouch still holds at the old rate.
        /// </summary>
        public float PlaybackRate
        {
            get { return _playbackRate; }
            set
            {
                // Exact float compare. Setting the current rate again keeps SoundTouch's buffered
                // audio.
                if (_playbackRate == value)
                {
                    return;
                }
                // The native instance is created on the first rate change and kept. From then on
                // its sample rate, channels and filter setting stay fixed.
                if (_handle == IntPtr.Zero)
                {
                    _handle = soundtouch_createInstance();
                    soundtouch_setSampleRate(_handle, (uint)_source.WaveFormat.SampleRate);
                    soundtouch_setChannels(_handle, (uint)_channels);
                    soundtouch_setSetting(_handle, (int)SoundTouchSettings.UseAaFilter, _profile.UseAntiAliasing ? 1 : 0);
                }
                _playbackRate = value;
                soundtouch_clear(_handle);
                // After a clear, Read must pull from the source again even if it had flushed
                // before.
                _sourceEnded = false;
                // Only one of tempo or rate is ever set, chosen by the profile.
                if (_profile.UseTempo)
                {
                    soundtouch_setTempo(_handle, value);
                }
                else
                {
                    soundtouch_setRate(_handle, value);
                }
            }
        }

        public int Read(float[] buffer, int offset, int count)
        {
            // At rate 1 SoundTouch is bypassed. Audio it holds from an earlier rate stays there
            // until the next change clears it.
            if (_playbackRate == 1.0f)
            {
                return _source.Read(buffer, offset, count);
            }

            // SoundTouch counts frames (one sample per channel), while the caller counts floats.
            // Example: count 4410 with 2 channels asks for 2205 frames.
            int wanted = count / _channels;
            int done = 0;
            float[] frame = new float[wanted * _channels];
            while (done < wanted)
            {
                // Each pass writes output at the start of frame, and it is copied into the
                // caller's buffer after the frames already done.
                int got = (int)soundtouch_receiveSamples(_handle, frame, (uint)(wanted - done));
                Array.Copy(frame, 0, buffer, offset + done * _channels, got * _channels);
                done += got;
                if (done >= wanted)
                {
                    break;
                }
                // Once flushed and drained, fewer samples than asked come back. A return of 0
                // tells NAudio the stream has ended.
                if (got == 0 && _sourceEnded)
                {
                    break;
                }
                if (got == 0)
                {
                    int read = _source.Read(_sourceBuffer, 0, _sourceBuffer.Length);
                    if (read > 0)
                    {
                        // putSamples takes frames, so the float count is divided by channels.
                        soundtouch_putSamples(_handle, _sourceBuffer, (uint)(read / _channels));
                    }
                    else
                    {
                        // The source is at its end: let SoundTouch give out what it still holds.
                        soundtouch_flush(_handle);
                        _sourceEnded = true;
                    }
                }
            }
            // Converts frames back to floats for the caller.
            return done * _channels;
        }

        public void Dispose()
        {
            // Zeroing the handle makes a second Dispose do nothing.
            if (_handle != IntPtr.Zero)
            {
                soundtouch_destroyInstance(_handle);
                _handle = IntPtr.Zero;
            }
        }

        [DllImport(SoundTouchDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr soundtouch_createInstance();

        [DllImport(SoundTouchDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void soundtouch_destroyInstance(IntPtr handle);

        [DllImport(SoundTouchDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void soundtouch_setRate(IntPtr handle, float newRate);

        [DllImport(SoundTouchDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void soundtouch_setTempo(IntPtr handle, float newTempo);

        [DllImport(SoundTouchDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void soundtouch_setChannels(IntPtr handle, uint numChannels);

        [DllImport(SoundTouchDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void soundtouch_setSampleRate(IntPtr handle, uint srate);

        [DllImport(SoundTouchDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int soundtouch_setSetting(IntPtr handle, int settingId, int value);

        [DllImport(SoundTouchDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void soundtouch_putSamples(IntPtr handle, float[] samples, uint numSamples);

        /// <summary>
        /// [Out] copies what SoundTouch writes back into the managed array.
        /// </summary>
        [DllImport(SoundTouchDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint soundtouch_receiveSamples(IntPtr handle, [Out] float[] outBuffer, uint maxSamples);

        [DllImport(SoundTouchDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void soundtouch_flush(IntPtr handle);

        [DllImport(SoundTouchDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void soundtouch_clear(IntPtr handle);
    }
}
