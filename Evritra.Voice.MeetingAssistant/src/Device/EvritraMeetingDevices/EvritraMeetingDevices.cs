/*
 * Declares the delegate types and the interface for a device upgrade driven through native code.
 * The cdecl setter delegates hand success, progress and error callbacks to that code.
 * DeviceInterface groups version lookup, starting an upgrade from sdkPath and fwPath, and a forced
 * stop.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.Contracts;
using System.Windows.Controls.Primitives;

namespace Evritra.Voice.MeetingAssistant.Device.EvritraMeetingDevices
{
    /// <summary>
    /// Native code may keep the callback it receives, so the managed delegate passed in must stay
    /// referenced for as long as calls can still arrive.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public delegate void SetCallbackSuccess(CallbackSuccess fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public delegate void SetCallbackProgress(CallbackProgress fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public delegate void SetCallbackError(CallbackError fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public delegate IntPtr CloseFiringUpgrade();
    public delegate int CallbackSuccess(int code, String text);
    public delegate int CallbackProgress(int progress, int max);
    public delegate int CallbackError(int code, String text);

    interface DeviceInterface
    {
        // SDK获取版本
        String VersionToStr(string sdkPath);
        // 开启升级
        void UpdateVersion(string sdkPath, string fwPath);
        // 强制关闭升级
        void ForceStopUpgrade();

        SetCallbackSuccess setCallbackSuccess { get; set; }

        SetCallbackProgress setCallbackProgress { get; set; }

        SetCallbackError setCallbackError { get; set; }
    }
}
