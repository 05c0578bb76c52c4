/*
 * Per-connection state for ChannelServer: the connected pipe stream, a fixed read buffer and
 * ReadCache, which holds received bytes until a whole frame can be cut from it.
 */
using System.Collections.Generic;
using System.IO.Pipes;

namespace Evritra.Voice.Common
{
    public class ClientContext
    {
        public const int MAX_BUFFER_SIZE = 4096;

        public string Name { get; set; }
        public string Id { get; set; }
        public ClientType ClientType { get; set; }
        public bool IsRegistered { get; set; }

        public byte[] readBuffer = new byte[MAX_BUFFER_SIZE];
        public List<byte> ReadCache = new List<byte>();

        public NamedPipeServerStream Client { get; set; }

        public ClientContext()
        {
            IsRegistered = false;
            ClientType = ClientType.Unknown;
        }
    }
}
