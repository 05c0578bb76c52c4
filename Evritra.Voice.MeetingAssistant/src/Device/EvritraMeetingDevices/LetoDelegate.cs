/*
 * Declares two cdecl delegate types for native interop: one takes a pointer, one returns a
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.MeetingAssistant.Device.EvritraMeetingDevices
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UpdateVersion(IntPtr zipPath);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr VersionToStr();

}
