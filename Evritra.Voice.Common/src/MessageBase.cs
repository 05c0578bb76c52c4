/*
 * Shared base giving messages a ContentData payload that MessageParser converts.
 */
namespace Evritra.Voice.Common
{
    //消息基类
    public class MessageBase
    {
        public ContentData Content { get; set; }
    }
}
