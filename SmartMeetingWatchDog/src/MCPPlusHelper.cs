using System;
using System.Runtime.InteropServices;
using Evritra.Voice.Common;

namespace SmartMeetingWatchDog
{
    /// <summary>
    /// Reads the MCPPlus firmware version through the device SDK modelmcpplussdk.dll, which, like
    /// the other meeting-device SDKs, exports VersionToStr returning an ANSI string. The result is
    /// empty when the SDK is missing or gives no version.
    /// </summary>
    public class MCPPlusHelper
    {
        private const string ClassName = nameof(MCPPlusHelper);

        public static MCPPlusHelper Instance { get; } = new MCPPlusHelper();

        [DllImport("modelmcpplussdk.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VersionToStr();

        public string GetVersion()
        {
            try
            {
                IntPtr pVersion = VersionToStr();
                return pVersion == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(pVersion).Trim();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetVersion", "Failed: " + ex.Message, Array.Empty<object>());
                return "";
            }
        }
    }
}
