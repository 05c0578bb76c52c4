/*
 * Device enums. AudioDeviceType has explicit values, with Unknown at 0. The other two enums are
 * numbered by declaration order from 0.
 */
using Evritra.Voice.VoiceViewModel.Common;

namespace Evritra.Voice.VoiceViewModel.ViewModel.Setting
{
    public enum MeetingDeviceChangeType
    {
        Enable,
        Disable
    }

    public enum AudioDeviceType
    {
        Unknown = 0,
        OutputDevice = 1,
        InputDevice = 2
    }

    public enum AudioDeviceAvailable
    {
        InputAvailable,
        OutputAvailable,
        BothAvailable,
        InputUnavailable,
        OutputUnavailable,
        BothUnavailable
    }
}
