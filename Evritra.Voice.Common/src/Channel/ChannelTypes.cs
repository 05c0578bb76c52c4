using System.IO.Pipes;
using System.Threading;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// The kind of program a pipe client registers as. None and Unknown are one value: a client
    /// that has not registered.
    /// </summary>
    public enum ClientType
    {
        Unknown = 0,
        None = Unknown,
        MeetingAssistant = 1,
    }

    /// <summary>
    /// Events of the pipe server. The names the controller switches on stand for the same values
    /// as the ones the server raises.
    /// </summary>
    public enum ChannelEvent
    {
        Started,
        ServerWaitClient = Started,
        Connect,
        ServerConnected = Connect,
        Disconnect,
        Stopped,
        ServerCreateWorkerFailed,
        ClientWaitServer,
        ClientConnected,
    }

    public delegate void ChannelNotifyEventHandler(ChannelEvent evt, object data);

    public delegate void ChannelMessageEventHandler(ClientContext ctx, string message, ushort serialnum);

    public enum NamedPipeServerState
    {
        unstart,
        starting,
        started,
    }

    public class ServerListener
    {
        public NamedPipeServerStream Server { get; set; }
    }

    public enum MsgFinishReason
    {
        Complete,
        Error,
    }

    public delegate void MessageCallback(MsgFinishReason reason, string response);

    public class MessageCallbackItem
    {
        public MessageCallback Callback { get; set; }
        public Timer OverTimer { get; set; }
    }
}

namespace Evritra.Voice.DataModels
{
    public enum ChannelState
    {
        Disconnect,
        Connected,
        Registered,
        Exit,
    }

    public delegate void ChannelMessageEventHandle(string message, ushort serialnum);

    public delegate void ChannelStateEventHandle(ChannelState state, object data);
}
