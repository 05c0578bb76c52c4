/*
 * Receives captured audio from a native recorder through a callback and keeps it in two byte
 * caches. A single lazily created instance is used. StartRecord registers OnAudioDataEvent with
 * the native wrapper and then starts recording, and StopRecord stops the recording and then
 * uninitializes the wrapper. The native side calls back with an event code: codes 1 and 2 append
 * data to the caches, code 4 raises AudioIntensityEvent with the value it carries, and code 10 is
 * only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Evritra.Voice.Common;

namespace Evritra.Voice.AIMeetingManagerEngine
{
    public class VoiceRecorder
    {
        public const int REUQEST_WAIT_TIMEOUT = 10000;
        public const int REQUEST_DATA_SIZE = 3200;
        /// <summary>
        /// Upper bound in bytes for each of _audioCache and _audioCache2; data that arrives once a
        /// cache is full is logged and dropped.
        /// </summary>
        public const int MAX_CACHE_SIZE = 64000;
        private const string Tag = @"VoiceRecorder";

        private ulong _audioFilePosition;
        /// <summary>
        /// Holding the delegate in a field keeps it reachable for the garbage collector while
        /// native code may still call it.
        /// </summary>
        private AudioCaptureCallback _captureCallback;
        private List<byte> _audioCache = new List<byte>();
        private List<byte> _audioCache2 = new List<byte>();
        /// <summary>
        /// Guards both caches; every append in OnAudioDataEvent happens while holding it.
        /// </summary>
        private readonly object _audioCacheLock = new object();
        private InputSourceType _audioSourceType;
        public event Action<int> AudioIntensityEvent;

        private VoiceRecorder()
        {
        }

        private static readonly object _sLock = new object();

        private static VoiceRecorder _sInstance;

        /// <summary>
        /// Double-checked locking: the unlocked null test skips the lock once the instance exists,
        /// and the second test inside the lock stops two threads that both saw null from creating
        /// two instances.
        /// </summary>
        public static VoiceRecorder Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                            _sInstance = new VoiceRecorder();
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// Returns false when the native wrapper fails to initialize or StartRecord throws;
        /// otherwise returns what the native call reports. Each call creates a new callback
        /// delegate that replaces the previous one.
        /// </summary>
        public bool StartRecord(InputSourceType inputSource, string savingPathname, string inputDeviceId, string outputDeviceId)
        {
            var ret = false;
            _captureCallback = new AudioCaptureCallback(OnAudioDataEvent);
            if (!NativeModelWrapper.Initial(_captureCallback))
            {
                Logger.Instance.Info(Tag, nameof(StartRecord), "Initial NativeWrapper failed");
                return ret;
            }

            try
            {
                ret = NativeModelWrapper.StartRecord((uint)inputSource, inputDeviceId, outputDeviceId, savingPathname);
            }
            catch (System.Exception e)
            {
                Logger.Instance.Info(Tag, nameof(StartRecord), e.Message);
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// Stops recording before uninitializing the wrapper, the reverse of the order in which
        /// StartRecord sets them up.
        /// </summary>
        public void StopRecord()
        {
            NativeModelWrapper.StopRecord();
            NativeModelWrapper.Uninitial();
        }

        /// <summary>
        /// Runs on whatever thread the native recorder calls from. Any exception is caught and
        /// dropped, so none leaves the callback.
        /// </summary>
        private void OnAudioDataEvent(uint evt, uint param, IntPtr pbuf, int len, IntPtr pbuf2, int len2)
        {
            try
            {
                if (evt == 1u)
                {
                    _audioFilePosition = param;
                    lock (_audioCacheLock)
                    {
                        // Copies at most the free room: with 63000 bytes cached and len 3200,
                        // spare is 1000, and only the first 1000 bytes of the incoming buffer are
                        // kept.
                        var spareLength = MAX_CACHE_SIZE - _audioCache.Count;
                        if (spareLength <= 0)
                        {
                            Logger.Instance.Info(Tag, nameof(OnAudioDataEvent), $@"_audioCache overflow, inbuffer length {len}");
                        }
                        else
                        {
                            var buffer = new byte[len];
                            Marshal.Copy(pbuf, buffer, 0, len);
                            _audioCache.AddRange(buffer.Take((len < spareLength) ? len : spareLength));
                        }
                    }
                }
                else if (evt == 2u)
                {
                    _audioFilePosition = param;
                    lock (_audioCacheLock)
                    {
                        var spareLength = MAX_CACHE_SIZE - _audioCache.Count;
                        if (spareLength <= 0)
                        {
                            Logger.Instance.Info(Tag, nameof(OnAudioDataEvent), $@"_audioCache overflow, inbuffer length {len}");
                        }
                        else
                        {
                            var buffer = new byte[len];
                            Marshal.Copy(pbuf, buffer, 0, len);
                            _audioCache.AddRange(buffer.Take((len < spareLength) ? len : spareLength));
                        }

                        // The second buffer fills _audioCache2 by the same rule, whether or not
                        // the first cache had room.
                        var spareLength2 = MAX_CACHE_SIZE - _audioCache2.Count;
                        if (spareLength2 <= 0)
                        {
                            Logger.Instance.Info(Tag, nameof(OnAudioDataEvent), $@"_audioCacheLoopback overflow, inbuffer length {len2}");
                        }
                        else
                        {
                            var buffer = new byte[len2];
                            Marshal.Copy(pbuf2, buffer, 0, len2);
                            _audioCache2.AddRange(buffer.Take((len2 < spareLength2) ? len2 : spareLength2));
                        }
                    }
                }
                else if (evt == 4u)
                {
                    // Subscribers run on the callback thread, inside the try, so an exception they
                    // throw is swallowed here.
                    AudioIntensityEvent?.Invoke((int)param);
                    Logger.Instance.Debug(Tag, param.ToString());
                }
                else if (evt == 10u)
                {
                    Logger.Instance.Info(Tag, nameof(OnAudioDataEvent), "recv evt " + evt);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Averages the absolute value of up to 160 16-bit samples (the first 320 bytes) and scales
        /// it so that a mean of about 32767/3 or more gives 100. For example, a mean of 5461 gives
        /// 5461 * 300 / 32767 = 49. BitConverter reads the samples in the machine's byte order.
        /// </summary>
        int GetPcmIntensity(byte[] pcmdata, int size)
        {
            int intensity = 0;
            double meanValue = 0;
            short curValue = 0;

            if (size > 320)
            {
                size = 320;
            }

            try
            {
                for (int i = 0; i <= size - 2; i += 2)
                {
                    curValue = BitConverter.ToInt16(pcmdata, i);
                    meanValue += Math.Abs(curValue);
                }
                // The divisor is size / 2 in integer arithmetic, matching the loop's sample count,
                // so an odd trailing byte is ignored: size 5 reads two samples and divides by 2.
                meanValue /= size / 2;
                if (meanValue > 0)
                {
                    intensity = (int)(meanValue * 300 / 32767);
                }
                if (intensity > 100)
                {
                    intensity = 100;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("VsiClient", "GetPcmIntensity", ex.Message);
            }

            return intensity;
        }
    }
}
