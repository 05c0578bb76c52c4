using Evritra.Voice.Common;
using NAudio.CoreAudioApi;
using System;

namespace Evritra.Voice.SystemController
{
    /// <summary>
    /// Windows settings the app reads and changes.
    /// </summary>
    public static class DesktopSettings
    {
        /// <summary>
        /// The default communications microphone: whether it is on (not muted) and muting it.
        /// </summary>
        public static class AudioDevices
        {
            private const string ClassName = nameof(AudioDevices);

            public static bool GetMicrophoneOn()
            {
                try
                {
                    using (var enumerator = new MMDeviceEnumerator())
                    {
                        return !enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Communications).AudioEndpointVolume.Mute;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "GetMicrophoneOn", "Failed for {0}", ex.Message);
                    return false;
                }
            }

            /// <summary>
            /// With toggle true the microphone's mute state is flipped; the volume notification
            /// then reports the new state.
            /// </summary>
            public static void MicrophoneToggle(bool toggle)
            {
                if (!toggle)
                {
                    return;
                }
                try
                {
                    using (var enumerator = new MMDeviceEnumerator())
                    {
                        var volume = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Communications).AudioEndpointVolume;
                        volume.Mute = !volume.Mute;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "MicrophoneToggle", "Failed for {0}", ex.Message);
                }
            }
        }
    }
}
