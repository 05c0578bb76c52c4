/*
 * Five background corner styles; None is 0, the default.
 */
#nullable enable annotations

namespace Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords
{
    public enum BackgroundStyle
    { 
        None,
        UpDownRadius,
        UpRadius,
        NoRadius,
        DownRadius        
    }
}
