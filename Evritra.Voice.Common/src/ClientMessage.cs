/*
 * Client command message: version defaulting to 2.0, message text, command, and inherited Content
 * payload.
 */
using System;

namespace Evritra.Voice.Common
{
    [Serializable]
    public class ClientMessage : MessageBase
    {
        public string Version { get; set; } = "2.0";
        public string Msg { get; set; }
        public string Command { get; set; }
    }
}
