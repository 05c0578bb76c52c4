/*
 * Exposes the interface identifiers of the audio COM interfaces as static Guid fields, each taken
 * from its interface type's GUID.
 */
using System;

namespace Evritra.Voice.Common
{
	public class IIDs
	{
		public static Guid IID_IAudioClient = typeof(IAudioClient).GUID;
		public static Guid IID_IAudioCaptureClient = typeof(IAudioCaptureClient).GUID;
		public static Guid IID_ISimpleAudioVolume = typeof(ISimpleAudioVolume).GUID;
		public static Guid IID_IAudioEndpointVolume = typeof(IAudioEndpointVolume).GUID;
		public static Guid IID_IAudioSessionManager2 = typeof(IAudioSessionManager2).GUID;
	}
}
