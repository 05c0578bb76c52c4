using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Native capture callback, called on the capture thread. evt 2: param is the recording
    /// position in milliseconds, pbuf/len the microphone PCM and pbuf2/len2 the speaker loopback
    /// PCM, 3200 bytes each (100 ms of 16 kHz 16-bit mono); evt 4: param is the sound intensity,
    /// 0 to 100; evt 10: the capture device is no longer available.
    /// </summary>
    public delegate void AudioCaptureCallback(uint evt, uint param, IntPtr pbuf, int len, IntPtr pbuf2, int len2);

    /// <summary>
    /// The program's wrapper of NativeModel.dll. One capture session at a time: Initial registers
    /// the callback, StartRecord starts capture of the source (1 microphone, 2 speaker, other
    /// values both) and writes the two-channel WAV recording to savingPath, StopRecord ends it.
    /// </summary>
    public static class NativeModelWrapper
    {
        /// <summary>
        /// Identifier of this machine, read through the native module on every access.
        /// </summary>
        public static string DeviceUUID
        {
            get
            {
                return Marshal.PtrToStringUni(NativeModel.NativeMethods.GetDeviceUUID());
            }
        }

        public static void InitAppdata(string appDataPath, string productName, string version)
        {
            NativeModel.NativeMethods.InitAppdata(appDataPath, productName, version);
        }

        public static bool Initial(AudioCaptureCallback callback)
        {
            return NativeModel.NativeMethods.Initial(callback);
        }

        public static void Uninitial()
        {
            NativeModel.NativeMethods.Uninitial();
        }

        public static bool StartRecord(uint source, string inputDeviceId, string outputDeviceId, string savingPath)
        {
            return NativeModel.NativeMethods.StartRecord(source, inputDeviceId, outputDeviceId, savingPath);
        }

        public static void StopRecord()
        {
            NativeModel.NativeMethods.StopRecord();
        }

        public static bool ChangeAudioDevice(uint type, string deviceId)
        {
            return NativeModel.NativeMethods.ChangeAudioDevice(type, deviceId);
        }

        public static bool ChangeAudioSource(uint source)
        {
            return NativeModel.NativeMethods.ChangeAudioSource(source);
        }

        /// <summary>
        /// Creates the named event that marks this client as running, for as long as the process
        /// holds it; ReleaseLifeCycleEvent closes it.
        /// </summary>
        public static bool CreateLifeCycleEvent(string name, bool initialState)
        {
            return NativeModel.NativeMethods.CreateLifeCycleEvent(name, initialState);
        }

        public static void ReleaseLifeCycleEvent()
        {
            NativeModel.NativeMethods.ReleaseLifeCycleEvent();
        }

        /// <summary>
        /// True when the process runs as a packaged (store) app.
        /// </summary>
        public static bool IsUwpApp()
        {
            return NativeModel.NativeMethods.IsUwpApp();
        }
    }
}
