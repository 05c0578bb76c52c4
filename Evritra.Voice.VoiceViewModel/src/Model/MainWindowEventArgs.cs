/*
 * Event data that pairs a main-window event kind with an untyped argument object.
 */
using System;

namespace Evritra.Voice.VoiceViewModel.Model
{
    public class MainWindowEventArgs:EventArgs
    {
        public MainWindowEventType Type { get; set; }
        public object Args { get; set; }
    }
}
