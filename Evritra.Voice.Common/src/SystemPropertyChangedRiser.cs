/*
 * Public static delegates that signal system property changes and audio-session creation.
 */
using System;

namespace  Evritra.Voice.Common
{
    public class SystemPropertyChangedRiser
    {
        public static Action<string, int> SystemPropertyChangedEvent;
        public static Action<string, AudioSessionState> AudioSessionCreated;
    }
}
