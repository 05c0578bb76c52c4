namespace Evritra.Voice.Common
{
    /// <summary>
    /// The connection check before a feature that needs the speech server, and its message.
    /// </summary>
    public static class NetworkHelper
    {
        public static bool CheckNet()
        {
            return NativeHelper.InternetGetConnectedState(out _, 0);
        }

        public static string GetErrorDesc()
        {
            return "网络连接异常，请检查网络后重试";
        }
    }
}
