using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common.NativeModel
{
    /// <summary>
    /// P/Invoke layer over NativeModel.dll, the program's native audio module: capture of the
    /// microphone and the speaker loopback, the two-channel WAV recording, and the few process
    /// helpers that NativeModelWrapper hands on. Strings cross as UTF-16, and a bool without
    /// MarshalAs is a four-byte Win32 BOOL.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("NativeModel.dll", EntryPoint = "GetDeviceUUID")]
        internal static extern IntPtr GetDeviceUUID();

        [DllImport("NativeModel.dll", EntryPoint = "InitAppdata", CharSet = CharSet.Unicode)]
        internal static extern void InitAppdata(string appDataPath, string productName, string version);

        /// <summary>
        /// The callback becomes a native function pointer, so the caller keeps the delegate
        /// referenced for as long as capture may call it.
        /// </summary>
        [DllImport("NativeModel.dll", EntryPoint = "Initial")]
        internal static extern bool Initial(AudioCaptureCallback callback);

        [DllImport("NativeModel.dll", EntryPoint = "Uninitial")]
        internal static extern void Uninitial();

        [DllImport("NativeModel.dll", EntryPoint = "StartRecord", CharSet = CharSet.Unicode)]
        internal static extern bool StartRecord(uint source, string inputDeviceId, string outputDeviceId, string savingPath);

        [DllImport("NativeModel.dll", EntryPoint = "StopRecord")]
        internal static extern void StopRecord();

        [DllImport("NativeModel.dll", EntryPoint = "ChangeAudioDevice", CharSet = CharSet.Unicode)]
        internal static extern bool ChangeAudioDevice(uint type, string deviceId);

        [DllImport("NativeModel.dll", EntryPoint = "ChangeAudioSource")]
        internal static extern bool ChangeAudioSource(uint source);

        [DllImport("NativeModel.dll", EntryPoint = "CreateLifeCycleEvent", CharSet = CharSet.Unicode)]
        internal static extern bool CreateLifeCycleEvent(string name, bool initialState);

        [DllImport("NativeModel.dll", EntryPoint = "ReleaseLifeCycleEvent")]
        internal static extern void ReleaseLifeCycleEvent();

        [DllImport("NativeModel.dll", EntryPoint = "IsUwpApp")]
        internal static extern bool IsUwpApp();
    }
}
