/*
 * Typed payload carried by messages; MessageParser converts Content to ContentType unless
 * UnSerializable is true.
 */
using System;

namespace Evritra.Voice.Common
{
    public class ContentData : IContentData
    {
        public string Name { get; set; }
        public bool CommandResult { get; set; }
        public Type ContentType { get; set; }
        public object Content { get; set; }
        public bool UnSerializable { get; set; }
    }
}
