using System;
using System.Linq;
using NAudio.CoreAudioApi;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// The program's view of the audio endpoints: which devices exist, the default ones, and the
    /// mute state of the default microphone, which it reports as "microphone" through
    /// SystemPropertyChangedRiser.
    /// </summary>
    public static class CoreAudioWrapper
    {
        private const string ClassName = nameof(CoreAudioWrapper);
        private static readonly object _lock = new object();
        private static MMDevice _captureDevice;
        private static MMDevice _loopbackDevice;

        public static string DefaultMicDeviceId { get; private set; }
        public static string DefaultSpeakerDeviceId { get; private set; }

        public static void DefaultDeviceChangeHandleProc(string deviceId, string settingName)
        {
            Logger.Instance.Info(ClassName, "DefaultDeviceChangeHandleProc", $"{settingName}={deviceId}");
            if (settingName == "default_micdevice")
            {
                DefaultMicDeviceId = deviceId;
            }
            else
            {
                DefaultSpeakerDeviceId = deviceId;
            }
        }

        /// <summary>
        /// Follows the default render (loopback) endpoint.
        /// </summary>
        public static void UpdateLoopbackEndpointVolumeDevice()
        {
            lock (_lock)
            {
                _loopbackDevice = GetDefault(DataFlow.Render, Role.Multimedia);
                DefaultSpeakerDeviceId = _loopbackDevice?.ID;
            }
        }

        /// <summary>
        /// Follows the default communications microphone and reports its mute state now and on
        /// every change.
        /// </summary>
        public static void UpdateCaptureEndpointVolumeDevice()
        {
            lock (_lock)
            {
                if (_captureDevice != null)
                {
                    _captureDevice.AudioEndpointVolume.OnVolumeNotification -= OnCaptureVolumeNotification;
                }
                _captureDevice = GetDefault(DataFlow.Capture, Role.Communications);
                DefaultMicDeviceId = _captureDevice?.ID;
                if (_captureDevice != null)
                {
                    _captureDevice.AudioEndpointVolume.OnVolumeNotification += OnCaptureVolumeNotification;
                    SystemPropertyChangedRiser.SystemPropertyChangedEvent?.Invoke("microphone", _captureDevice.AudioEndpointVolume.Mute ? 0 : 1);
                }
                else
                {
                    SystemPropertyChangedRiser.SystemPropertyChangedEvent?.Invoke("microphone", 0);
                }
            }
        }

        public static void DeviceChangeHandleProc(string deviceId, bool added)
        {
            Logger.Instance.Info(ClassName, "DeviceChangeHandleProc", $"{deviceId} added={added}");
            UpdateCaptureEndpointVolumeDevice();
        }

        public static void DeviceStatusChangeHandleProc(string deviceId, DeviceState state)
        {
            Logger.Instance.Info(ClassName, "DeviceStatusChangeHandleProc", $"{deviceId} state={state}");
            UpdateCaptureEndpointVolumeDevice();
        }

        public static bool IsFindMicDevice(string deviceId)
        {
            return IsFindDevice(DataFlow.Capture, deviceId);
        }

        public static bool IsFindSpeakerDevice(string deviceId)
        {
            return IsFindDevice(DataFlow.Render, deviceId);
        }

        /// <summary>
        /// Makes deviceId the system's default endpoint for every role.
        /// </summary>
        public static void SetDefaultEndpoint(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                return;
            }
            try
            {
                var policyConfig = (IPolicyConfig)new PolicyConfigClient();
                foreach (ERole role in new[] { ERole.eConsole, ERole.eMultimedia, ERole.eCommunications })
                {
                    policyConfig.SetDefaultEndpoint(deviceId, role);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "SetDefaultEndpoint", ex.Message);
            }
        }

        private static void OnCaptureVolumeNotification(AudioVolumeNotificationData data)
        {
            SystemPropertyChangedRiser.SystemPropertyChangedEvent?.Invoke("microphone", data.Muted ? 0 : 1);
        }

        private static bool IsFindDevice(DataFlow flow, string deviceId)
        {
            try
            {
                using (var enumerator = new MMDeviceEnumerator())
                {
                    return enumerator.EnumerateAudioEndPoints(flow, NAudio.CoreAudioApi.DeviceState.Active).Any(d => d.ID == deviceId);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "IsFindDevice", ex.Message);
                return false;
            }
        }

        private static MMDevice GetDefault(DataFlow flow, Role role)
        {
            try
            {
                using (var enumerator = new MMDeviceEnumerator())
                {
                    return enumerator.HasDefaultAudioEndpoint(flow, role) ? enumerator.GetDefaultAudioEndpoint(flow, role) : null;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetDefault", ex.Message);
                return null;
            }
        }
    }
}
