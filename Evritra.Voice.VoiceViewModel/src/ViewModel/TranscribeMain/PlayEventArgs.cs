using System;

namespace Evritra.Voice.VoiceViewModel.ViewModel.TranscribeMain
{
    /// <summary>
    /// Where the record's player should play from.
    /// </summary>
    public class PlayEventArgs : EventArgs
    {
        public TimeSpan? PlayPosition { get; set; }
    }
}
