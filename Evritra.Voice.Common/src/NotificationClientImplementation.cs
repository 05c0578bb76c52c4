/*
 * Receives audio endpoint notifications from Windows and forwards them to CoreAudioWrapper.
 * Default-device changes are tagged as speaker or microphone according to data flow. Endpoint
 * volume tracking is refreshed only for the multimedia role on render and for the communications
 * role on capture, because the system reports a default change once per role. Device additions,
 * removals and state changes go to their own handlers, and property changes are ignored.
 * Construction fails below Windows Vista.
 */
using System;

namespace Evritra.Voice.Common
{
    public class NotificationClientImplementation : IMMNotificationClient
    {
		public void OnDefaultDeviceChanged(EDataFlow dataFlow, ERole deviceRole, string defaultDeviceId)
		{
			if (dataFlow == EDataFlow.eRender)
			{
				CoreAudioWrapper.DefaultDeviceChangeHandleProc(defaultDeviceId, "default_speakerdevice");
				if (deviceRole == ERole.eMultimedia)
				{
					CoreAudioWrapper.UpdateLoopbackEndpointVolumeDevice();
				}
			}
			else if (dataFlow == EDataFlow.eCapture)
			{
				CoreAudioWrapper.DefaultDeviceChangeHandleProc(defaultDeviceId, "default_micdevice");
				if (deviceRole == ERole.eCommunications)
				{
					CoreAudioWrapper.UpdateCaptureEndpointVolumeDevice();
				}
			}
		}

		public void OnPropertyValueChanged(string deviceId, PropertyKey propertyKey)
		{
		}

		public void OnDeviceAdded(string deviceId)
		{
			CoreAudioWrapper.DeviceChangeHandleProc(deviceId, true);
		}

		public void OnDeviceRemoved(string deviceId)
		{
			CoreAudioWrapper.DeviceChangeHandleProc(deviceId, false);
		}

		public void OnDeviceStateChanged(string deviceId, DeviceState newState)
		{
			Console.WriteLine("OnDeviceStateChanged\n Device Id -->{0} : Device State {1}", deviceId, newState);

			CoreAudioWrapper.DeviceStatusChangeHandleProc(deviceId, newState);
		}

		public NotificationClientImplementation()
		{
			//not support os lower than vista
			if (Environment.OSVersion.Version.Major < 6)
			{
				throw new NotSupportedException("This functionality is only supported on Windows Vista or newer.");
			}
		}
    }
}
