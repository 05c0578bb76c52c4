using System;

namespace Evritra.Voice.VoiceEngine
{
    /// <summary>
    /// VsiInitial carries the VsiProperty after each token change, TextMessage a ServiceMessage for
    /// the view models.
    /// </summary>
    public enum EngineEventType
    {
        VsiInitial,
        TextMessage,
    }

    public class EngineEventArgs : EventArgs
    {
        public EngineEventType Type { get; set; }
        public object Args { get; set; }
    }
}
