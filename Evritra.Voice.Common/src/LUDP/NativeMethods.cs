/*
 * P/Invoke bindings to the native ludp.dll tracking library, with strings passed as UTF-16. Most
 * entry points are exposed directly. The wrappers prepare the raw memory the native side expects.
 * Initialize2 copies a LUDP_CONFIG struct into unmanaged memory. TrackEvent and
 * TrackEventWithCallback turn key/value tuples into a contiguous ParamPair array of BSTR pointers.
 * GetDeviceID turns the returned pointer into a string. The block each wrapper allocates with
 * AllocHGlobal is freed after the native call returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common.LUDP
{
    public sealed class NativeMethods
    {
        /// <summary>
        /// The defaults are filled in by the C# compiler at each call site, so the native function
        /// always receives all ten arguments.
        /// </summary>
        [DllImport("ludp.dll", EntryPoint = "initialize", CharSet = CharSet.Unicode)]
        public static extern int Initialize(IntPtr hWnd, string sAppToken, string sAppVersionName = "", uint sAppVersionCode = 1, string sCacheDir = "", string sChannel = "PRELOAD", string sProxyServer = "", bool bCustomProxy = false, int iLogLevel = 2, uint CacheMaxSize= 0);

        [DllImport("ludp.dll", EntryPoint = "initialize2", CharSet = CharSet.Unicode)]
        private  static extern int initialize2(IntPtr hWnd, IntPtr config);

        [DllImport("ludp.dll", EntryPoint = "trackEvent2",CharSet = CharSet.Unicode)]
        private static extern int TrackEvent2([MarshalAs(UnmanagedType.LPWStr)] string sCategory, [MarshalAs(UnmanagedType.LPWStr)] string sAction, [MarshalAs(UnmanagedType.LPWStr)] string sLabel, int iValue, int iPairCount, IntPtr pPairs);

        [DllImport("ludp.dll", EntryPoint = "trackEventWithCallback", CharSet = CharSet.Unicode)]
        private static extern int trackEventWithCallback([MarshalAs(UnmanagedType.LPWStr)] string sCategory, [MarshalAs(UnmanagedType.LPWStr)] string sAction, [MarshalAs(UnmanagedType.LPWStr)] string sLabel, int iValue, int iPairCount, IntPtr pPairs, TRACKEVENT_CALLBACK listener);

        /// <summary>
        /// By default a bool return or argument is marshalled as a 4-byte Win32 BOOL; this also
        /// holds for Finish.
        /// </summary>
        [DllImport("ludp.dll",EntryPoint = "isTrackerInitialized" ,CharSet = CharSet.Unicode)]
        public static extern bool IsTrackerInitialized();

        [DllImport("ludp.dll", EntryPoint = "disableTrack", CharSet = CharSet.Unicode)]
        public static extern int DisableTrack();

        [DllImport("ludp.dll", EntryPoint = "enableTrack", CharSet = CharSet.Unicode)]
        public static extern int EnableTrack();

        [DllImport("ludp.dll",EntryPoint = "trackWindowOntop", CharSet = CharSet.Unicode)]
        public static extern int TrackWindowOntop([MarshalAs(UnmanagedType.LPWStr)] string sWinName);

        [DllImport("ludp.dll",EntryPoint = "trackWindowBackstage" ,CharSet = CharSet.Unicode)]
        public static extern int TrackWindowBackstage([MarshalAs(UnmanagedType.LPWStr)] string sWinName);

        [DllImport("ludp.dll" , EntryPoint = "trackUserAction" ,CharSet = CharSet.Unicode)]
        public static extern int TrackUserAction([MarshalAs(UnmanagedType.LPWStr)] string sUserAction, [MarshalAs(UnmanagedType.LPWStr)] string sPageName);

        [DllImport("ludp.dll", EntryPoint = "trackAppStart", CharSet = CharSet.Unicode)]
        public static extern int TrackAppStart();

        [DllImport("ludp.dll", EntryPoint = "trackAppStop", CharSet = CharSet.Unicode)]
        public static extern int TrackAppStop();

        [DllImport("ludp.dll",EntryPoint = "finish", CharSet = CharSet.Unicode)]
        public static extern int Finish(bool sync = true);

        [DllImport("ludp.dll", EntryPoint = "getDeviceID", CharSet = CharSet.Unicode)]
        public static extern IntPtr getDeviceID();

        [DllImport("ludp.dll" ,EntryPoint ="setCertSN",CharSet = CharSet.Unicode)]
        private static extern int setCertSN([MarshalAs(UnmanagedType.LPWStr)] string sn1, [MarshalAs(UnmanagedType.LPWStr)] string sn2);

        public static int Initialize2(IntPtr hWnd, LUDP_CONFIG config)
        {
            // The struct is copied into a block sized by Marshal.SizeOf, so native code sees the
            // unmanaged layout. The block is freed right after the call, so native code has to
            // copy anything it keeps.
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LUDP_CONFIG)));
            Marshal.StructureToPtr(config, p, false);
            int ret = initialize2(hWnd, p);
            Marshal.FreeHGlobal(p);
            return ret;
        }

        public static int TrackEvent(string sCategory, string sAction, string sLabel, int iValue, List<Tuple<string, string>> listParams)
        {
            // A null listParams throws NullReferenceException. An empty list gives a pair count of
            // zero and a zero-sized allocation.
            int iPairCount = listParams.Count;
            ParamPair[] paramPairs = new ParamPair[iPairCount];

            for (int i = 0; i < iPairCount; ++i)
            {
                // Each key and value is copied into a BSTR, and the pair stores the two pointers.
                IntPtr pKeyBSTR = Marshal.StringToBSTR(listParams[i].Item1);
                IntPtr pValueBSTR = Marshal.StringToBSTR(listParams[i].Item2);
                paramPairs[i].Key = pKeyBSTR;
                paramPairs[i].Value = pValueBSTR;
            }

            IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ParamPair)) * iPairCount);

            for (int i = 0; i < iPairCount; ++i)
            {
                // Element i starts at base + i * SizeOf(ParamPair). If ParamPair is 16 bytes,
                // element 2 starts at offset 32.
                IntPtr ptr = new IntPtr(intPtr.ToInt64() + Marshal.SizeOf(typeof(ParamPair)) * i);
                Marshal.StructureToPtr(paramPairs[i], ptr, true);
            }

            // The pair array is freed as soon as this call returns, so native code must not keep
            // the pointer.
            int ret = TrackEvent2(sCategory, sAction, sLabel, iValue, iPairCount, intPtr);

            Marshal.FreeHGlobal(intPtr);
            return ret;
        }

        /// <summary>
        /// Marshals the pairs the same way as TrackEvent and also passes a listener delegate. The
        /// caller must keep that delegate referenced for as long as native code may invoke it,
        /// because only this call's argument keeps it alive.
        /// </summary>
        public static int TrackEventWithCallback(string sCategory, string sAction, string sLabel, int iValue, List<Tuple<string, string>> listParams, TRACKEVENT_CALLBACK listener)
        {
            int iPairCount = listParams.Count;
            ParamPair[] paramPairs = new ParamPair[iPairCount];

            for (int i = 0; i < iPairCount; ++i)
            {
                IntPtr pKeyBSTR = Marshal.StringToBSTR(listParams[i].Item1);
                IntPtr pValueBSTR = Marshal.StringToBSTR(listParams[i].Item2);
                paramPairs[i].Key = pKeyBSTR;
                paramPairs[i].Value = pValueBSTR;
            }

            IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ParamPair)) * iPairCount);

            for (int i = 0; i < iPairCount; ++i)
            {
                IntPtr ptr = new IntPtr(intPtr.ToInt64() + Marshal.SizeOf(typeof(ParamPair)) * i);
                Marshal.StructureToPtr(paramPairs[i], ptr, true);
            }

            int ret = trackEventWithCallback(sCategory, sAction, sLabel, iValue, iPairCount, intPtr, listener);

            Marshal.FreeHGlobal(intPtr);

            return ret;
        }

        public static string GetDeviceID()
        {
            // The pointer is read as a null-terminated UTF-16 string and is not freed here. A null
            // pointer gives null.
            IntPtr intPtr = getDeviceID();
            return Marshal.PtrToStringUni(intPtr);
        }

        public static int SetCertSN(string sn1, string sn2)
        {
            return setCertSN(sn1, sn2);
        }
    }
}
