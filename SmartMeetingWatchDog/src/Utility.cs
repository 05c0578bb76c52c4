using System.IO;
using System.Reflection;

namespace SmartMeetingWatchDog
{
    /// <summary>
    /// The watchdog is installed in the app's folder, so the app's executable is found beside it.
    /// </summary>
    public static class Utility
    {
        public static string EXE_PATH { get; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }
}
