using System;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Typed content of a message: ContentType names the type that Content is rebuilt as.
    /// </summary>
    public interface IContentData
    {
        Type ContentType { get; }
        object Content { get; set; }
        bool UnSerializable { get; }
    }
}
