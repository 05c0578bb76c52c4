/*
 * Client reply payload. As IContentData, its own Content is converted to ContentType by
 * MessageParser.ParseStringToClientMessageCallback.
 */
using System;

namespace Evritra.Voice.Common
{
    public class ClientMessageCallback : IContentData
    {
        public string Name { get; set; }
        public bool Result { get; set; }
        public string Response { get; set; }
        public Type ContentType { get; set; }
        public object Content { get; set; }
        public bool UnSerializable { get; set; }
    }
}
