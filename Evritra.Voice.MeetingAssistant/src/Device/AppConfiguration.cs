/*
 * Holds app-wide settings (recording storage path, smart-key launch option, app path, audio
 * device) in one shared instance; the private constructor blocks other creation, but Instance can
 * be reassigned.
 */
using Evritra.Voice.Common.Resources;
using Evritra.Voice.Common.Settings;
namespace Evritra.Voice.MeetingAssistant.Device
{
    public class AppConfiguration
    {
        public static AppConfiguration Instance { get; set; } = new AppConfiguration();
        private AppConfiguration()
        {}
        public string RecordingStoragePath { get; set; }
        public string SmartKeyLaunchOption { get; set; }
        public string AppFullPath { get; set; }
        public string AudioDevice { get; set; }
    }
}
