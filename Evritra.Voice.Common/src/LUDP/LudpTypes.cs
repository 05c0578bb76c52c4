using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common.LUDP
{
    /// <summary>
    /// Start settings of ludp.dll, in the order of its initialize() parameters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LUDP_CONFIG
    {
        public string AppToken;
        public string AppVersionName;
        public uint AppVersionCode;
        public string CacheDir;
        public string Channel;
        public string ProxyServer;
        [MarshalAs(UnmanagedType.Bool)]
        public bool CustomProxy;
        public int LogLevel;
        public uint CacheMaxSize;
    }

    /// <summary>
    /// One key/value pair of an event, both BSTRs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ParamPair
    {
        public IntPtr Key;
        public IntPtr Value;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void TRACKEVENT_CALLBACK(int result);
}

namespace Evritra.Voice.Common.Constants
{
}
