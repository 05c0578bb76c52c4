/*
 * Two-state switch; On is 0, the default value.
 */
using Evritra.Voice.VoiceViewModel.Common;
using Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords;
using System.Management;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
    public enum InputMicrophoneItem
    {
        On,
        Off
    }
}
