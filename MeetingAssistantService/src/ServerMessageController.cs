/*
 * Runs one process-wide controller that links a ChannelServer channel to in-process subscribers.
 * Initial subscribes to the channel's message and notify events and starts the channel, and
 * Uninitial undoes this. Incoming JSON is parsed into a ClientMessage, and its nested content is
 * re-deserialized to its concrete type. A Connect_Register message puts the client through a
 * certificate check and records it in the registered list, while messages from registered clients
 * go to MessageEventV2. Disconnect notifications remove contexts from that list, and SendMessage
 * and ResponseMessage reply through its first entry, with every access taken under a lock on the
 * list itself.
 */
using Evritra.Voice.Common;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace MeetingAssistantService
{
    /// <summary>
    /// Subscribers get the parsed message together with the sender's serial number, which they can
    /// pass back to ResponseMessage to answer that request.
    /// </summary>
    public delegate void MessageEventHanderV2(ClientType clientType, ClientMessage clientMessage, UInt16 serialNum);
    public delegate void MessageEventHanler(ClientType clienttype, string message, UInt16 serialnum);
    public class ServerMessageController
    {
        /// <summary>
        /// Used as the source tag in every log call of this class.
        /// </summary>
        readonly static string ClassName = typeof(ServerMessageController).Name;
        /// <summary>
        /// Guards only the creation of the singleton instance.
        /// </summary>
        readonly static object _sLock = new object();

        public MessageEventHanler MessageEvent;
        /// <summary>
        /// Raised from ParseChannelMessageV2 for messages sent by registered clients; with no
        /// subscriber, such messages are dropped.
        /// </summary>
        public MessageEventHanderV2 MessageEventV2;
        static private ServerMessageController _sInstance;
        /// <summary>
        /// Holds contexts that completed the Connect_Register handshake. Readers and writers lock
        /// this list object itself, and outgoing traffic always uses index 0, which is the earliest
        /// registered context still connected.
        /// </summary>
        private IList<ClientContext> _registeredClientList;
        /// <summary>
        /// Gets one manual-reset handle per Initial call and is emptied by Uninitial.
        /// </summary>
        private IList<EventWaitHandle> _clientList;
        private object _client_Assistant_Mutex = new object();
        private object _client_LeHomePresenter_Mutex = new object();

        /// <summary>
        /// Private so that instances can be obtained only through Instance.
        /// </summary>
        private ServerMessageController()
        {
            this._registeredClientList = new List<ClientContext>();
            this._clientList = new List<EventWaitHandle>();
        }

        static public ServerMessageController Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads that both saw null from creating two
                // instances.
                if (null == _sInstance)
                {
                    lock (_sLock)
                    {
                        if (null == _sInstance)
                        {
                            _sInstance = new ServerMessageController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// Initial .NET messenger.
        /// </summary>
        /// <returns></returns>
        public bool Initial()
        {
            // Starts non-signaled and stays signaled once set until it is reset explicitly.
            _clientList.Add(new EventWaitHandle(false, EventResetMode.ManualReset));
            // The handlers are attached before StartChannel so that events raised as the channel
            // starts are handled. Calling Initial twice would attach them twice, and each message
            // would then be handled twice.
            ChannelServer.Instance.ChannelMessageEvent += OnChannelMessageEvent;
            ChannelServer.Instance.ChannelNotifyEvent += OnChannelNotifyEvent;
            ChannelServer.Instance.StartChannel(true);
            return true;
        }

        /// <summary>
        /// Uninitial .NET messenger.
        /// </summary>
        /// <returns></returns>
        public void Uninitial()
        {
            // The registered client list is not cleared here, so contexts registered before
            // Uninitial stay in it.
            _clientList.Clear();
            // The channel is stopped before the handlers are detached, so events raised during
            // shutdown still reach them.
            ChannelServer.Instance.StopChannel();
            ChannelServer.Instance.ChannelNotifyEvent -= OnChannelNotifyEvent;
            ChannelServer.Instance.ChannelMessageEvent -= OnChannelMessageEvent;
        }

        /// <summary>
        /// Returns true whatever the state of the registered list.
        /// </summary>
        public bool IsClientRegistered()
        {
            return true;
        }

        /// <summary>
        /// Send the service start event to client app.
        /// </summary>
        /// <returns></returns>
        public bool SendServiceStartEvent()
        {
            try
            {
                Logger.Instance.Info(ClassName, "SendServiceStartEvent", "Begin", null);
                Logger.Instance.Info(ClassName, "SendServiceStartEvent", "Call LaunchAndSendMessage with start paramter(lvastart)", null);

                // Returns the result of LaunchAndSendMessage, passing "ServiceLaunched" as its
                // parameter and a null message.
                return LaunchAndSendMessage(null, null, "ServiceLaunched");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "SendServiceStartEvent", "exception is {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Send start event to client app when autoStart is true or the client is running.
        /// Note: If the client is not running and autostart is false, return false.
        /// </summary>
        /// <param name="autoStart"></param>
        /// <returns></returns>
        public bool SendServiceStartEventToPresenter(bool autoStart)
        {
            // Finds a running presenter by comparing full executable paths, so a same-named
            // process started from another folder does not count. If MainModule throws for an
            // inaccessible process, the outer catch makes the method return false.
            bool IsPresenterRunning()
            {
                var processes = Process.GetProcessesByName("MeetingAssistant");
                if (processes == null || processes.Length == 0)
                {
                    return false;
                }

                foreach (Process process in processes)
                {
                    // ApplicationBase is this service's own directory, so the presenter must live
                    // beside it, e.g. base "D:\App\" gives "D:\App\MeetingAssistant.exe".
                    string executePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                    Logger.Instance.Info(ClassName, "SendServiceStartEventToPresenter", "executePath=" + executePath, null);

                    if (Path.Combine(executePath, "MeetingAssistant.exe").Equals(process.MainModule.FileName, StringComparison.OrdinalIgnoreCase)) return true;
                }
                return false;
            }

            try
            {
                Logger.Instance.Info(ClassName, "SendServiceStartEventToPresenter", string.Format("autoStart={0}", autoStart), null);
                LogonState logonState = NativeHelper.GetLogonState();
                Logger.Instance.Info(ClassName, "SendServiceStartEventToPresenter", "Logon state={0}", logonState.ToString());
                // On the lock screen the method reports success without sending anything.
                if (LogonState.SessionlockScreen == logonState)
                {
                    Logger.Instance.Info(ClassName, "SendServiceStartEventToPresenter", "Stop Proceed when lock screen page, and no user is logged in", null);
                    return true;
                }

                // autoStart true sends at once. autoStart false sends only when the presenter is
                // already running, and otherwise falls through to return false.
                if (autoStart)
                {
                    Logger.Instance.Info(ClassName, "SendServiceStartEventToPresenter", string.Format("autoStart={0}, Call LaunchAndSendMessage with start paramter(lvastart)", autoStart), null);
                    return LaunchAndSendMessage(null, null, "ServiceLaunched");
                }
                else
                {
                    bool isPresenterRunning = IsPresenterRunning();
                    if (isPresenterRunning)
                    {
                        Logger.Instance.Info(ClassName, "SendServiceStartEventToPresenter", string.Format("autoStart={0}, isPresenterRunning={1}, Call LaunchAndSendMessage with start paramter(lvastart)", autoStart, isPresenterRunning), null);
                        return LaunchAndSendMessage(null, null, "ServiceLaunched");
                    }
                    else
                    {
                        Logger.Instance.Info(ClassName, "SendServiceStartEventToPresenter", string.Format("autoStart={0}, isPresenterRunning={1}, Action aborted.", autoStart, isPresenterRunning), null);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Logged under the "SendServiceStartEvent" tag rather than this method's name.
                Logger.Instance.Error(ClassName, "SendServiceStartEvent", "exception is {0}", ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Only message and callback reach the channel; isNeedLaunch and parameter are not read.
        /// </summary>
        public bool SendMessage(string message, MessageCallback callback = null, bool isNeedLaunch = true, string parameter = null)
        {
            try
            {
                Logger.Instance.Debug(ClassName, "SendMessage", "Message is {0}", message);
                LogonState logonState = NativeHelper.GetLogonState();
                Logger.Instance.Debug(ClassName, "SendMessage", "Logon state is {0}", logonState.ToString());
                // As in SendServiceStartEventToPresenter, the lock screen yields true and nothing
                // is sent.
                if (LogonState.SessionlockScreen == logonState)
                {
                    Logger.Instance.Info(ClassName, "SendMessage", "Stop Proceed when lock screen page, and no user is logged in", "");
                    return true;
                }

                // Holding the lock stops a Disconnect notification from removing the context
                // between reading index 0 and sending to it.
                lock (this._registeredClientList)
                {
                    // With no registered client, indexing throws ArgumentOutOfRangeException,
                    // which the catch below turns into false.
                    ClientContext ctx = this._registeredClientList[0];
                    Logger.Instance.Debug(ClassName, "SendMessage", "processing 1 message is: {0}", message);
                    return ChannelServer.Instance.SendMessage(ctx, message, callback);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "SendMessage", "exception is {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Has no try/catch, so an empty registered list throws out to the caller. serialnum must
        /// be the serial of the request being answered.
        /// </summary>
        public bool ResponseMessage(string message, UInt16 serialnum)
        {
            lock (this._registeredClientList)
            {
                ClientContext ctx = this._registeredClientList[0];
                return ChannelServer.Instance.ResponseMessage(ctx, message, serialnum);
            }
        }

        /// <summary>
        /// 得到字符串转换成Messag具体的类的Content中不是IMessage类型的serializable数据
        /// Content的JSon字符串解析出来对应的类型的数据
        /// MessageBase.Content的类型是QMessageContent，不能正确的解析出子类中的Contents类中各个属性的数据
        /// 这里依据子类中定义的Content的类型把其Json字符串再正确解析一次
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private static bool DeserializeIMessage(ContentData message)
        {
            // ContentType names the concrete runtime type that Content should become.
            if (message == null) return false;
            Type type = message.ContentType;

            // Deserialize contents by specific content type.
            var methods = typeof(JsonConvert).GetMethods(BindingFlags.Static | BindingFlags.Public)
                .Where(m => m.Name == "DeserializeObject" && m.IsGenericMethod);
            // Reflection selects the generic DeserializeObject overload whose only parameter is a
            // string, that is DeserializeObject<T>(string), and closes it over ContentType.
            Type paramType = typeof(string);
            MethodInfo method = null;
            foreach (var item in methods)
            {
                var param = item.GetParameters();
                if (param.Length == 1)
                {
                    int i = 0;
                    // i reaches param.Length only when every parameter is a string, and only then
                    // is the generic method built.
                    for (; i < param.Length; i++)
                    {
                        if (param[i].ParameterType != paramType) break;
                    }
                    if (i == param.Length)
                    {
                        method = item.MakeGenericMethod(type);
                    }
                    if (method != null) break;
                }
            }
            if (method != null)
            {
                object[] parameters = new object[1];
                // Content was first built against the base type, which loses subclass fields.
                // Serializing it back to JSON and deserializing with the concrete type recovers
                // them.
                parameters[0] = JsonConvert.SerializeObject(message.Content);
                message.Content = method.Invoke(null, parameters);
                var contentData = message.Content as ContentData;
                // Recurses while the new content is itself ContentData and not flagged
                // UnSerializable, so nested contents are typed level by level. The recursion ends
                // with true when the content is not ContentData or is flagged.
                return contentData == null || contentData.UnSerializable || DeserializeIMessage(contentData);
            }
            else
            {
                // When no matching overload is found, Content is left as it is and the method
                // still reports success.
                return true;
            }
        }
       
        /// <summary>
        /// 根据Json字符串转换成对应的类的实例,并对Content中的对象进一步转换成自己的类型
        /// </summary>
        /// <typeparam name="M"></typeparam>
        /// <param name="msg"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool ParseStringToMessage<M>(string msg, out M message) where M : MessageBase
        {
            try
            {
                Logger.Instance.Info(ClassName, "ParseStringToMessage", " Begin", null);
                // A null or empty input yields false with a default message.
                if (string.IsNullOrEmpty(msg))
                {
                    message = default(M);
                    return false;
                }

                // For the JSON literal "null" this returns null, and reading Content then throws;
                // the catch turns that into false.
                message = JsonConvert.DeserializeObject<M>(msg);
                ContentData content = message.Content;
                if (content != null && !content.UnSerializable)
                {
                    // The nested result is ignored, so a message whose inner content stays untyped
                    // still parses as true. Exceptions thrown from the reflective call do reach
                    // the catch.
                    ServerMessageController.DeserializeIMessage(content);
                }
                Logger.Instance.Info(ClassName, "ParseStringToMessage", "end and return true", null);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ServerMessageController", "ParseStringToMessage", "exception=" + ex.Message, null);
                message = default(M);
                return false;
            }
        }

        #region 与客户端上下文相关-------------------------------
        /// <summary>
        /// 连接通道的Task的循环消息处理
        /// </summary>
        /// <param name="ctx">与客户端通信上下文</param>
        /// <param name="message">json字符串</param>
        /// <param name="serialnum">如果要回复消息,回复消息的id</param>
        private void OnChannelMessageEvent(ClientContext ctx, string message, UInt16 serialnum)
        {
            try
            {
                Logger.Instance.Info(ClassName, "OnChannelMessageEvent", " message is " + message, null);
                ClientMessage messageData;
                // A message that fails to parse is only logged and gets no reply.
                if (ParseStringToMessage<ClientMessage>(message, out messageData))
                {
                    if (null != messageData)
                    {
                        ParseChannelMessageV2(ctx, messageData, serialnum);
                    }
                }
                Logger.Instance.Info(ClassName, "OnChannelMessageEvent", " End", null);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OnChannelMessageEvent", "Exception: " + ex.Message, null);
            }
        }

        
        /// <summary>
        ///  Register the client or pass the parsed message on to the subscribers
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="message"></param>
        /// <param name="serialnum"></param>
        private void ParseChannelMessageV2(ClientContext ctx, ClientMessage message, UInt16 serialnum)
        {
            try
            {
                Logger.Instance.Info(ClassName, "ParseChannelMessageV2", "Begin", null);
                // Msg is matched without regard to case, but Command must match "Connect_Register"
                // exactly. A null Msg or Command throws and is logged by the catch below.
                if (message.Msg.Equals("Connect", StringComparison.OrdinalIgnoreCase) && message.Command.Equals("Connect_Register"))
                {
                    lock (this._registeredClientList)
                    {
                        // 消息中有注册过来的是哪个进程的消息
                        ClientType clientType;
                        // When Content does not carry a ClientType, nothing is sent, the context
                        // is neither registered nor released, and the request gets no reply.
                        if ((message.Content != null) && (message.Content.Content is ClientType))
                        {
                            clientType = (ClientType)message.Content.Content;
                            ctx.Name = clientType.ToString();
                            ctx.ClientType = clientType;
                            // check certificate for client program
                            if (!CertificateValidator.Instance.CertificateValidate(ctx))
                            {
                                // The rejected context gets a failure result for its request
                                // serial and is then released, so it never enters the registered
                                // list.
                                var failedResult = JsonConvert.SerializeObject(new RegisterResultData { Result = false, ResultCode = 11104 });
                                ChannelServer.Instance.ResponseMessage(ctx, failedResult, serialnum);
                                ChannelServer.Instance.ReleaseClientContext(ctx);
                                return;
                            }

                            if (clientType == ClientType.None)
                            {
                                var failedResult = JsonConvert.SerializeObject(new RegisterResultData { Result = false, ResultCode = 11101 });
                                ChannelServer.Instance.ResponseMessage(ctx, failedResult, serialnum);
                                ChannelServer.Instance.ReleaseClientContext(ctx);
                                return;
                            }

                            // List.Add does not check for duplicates, so a second registration on
                            // the same context adds it again. Disconnect's Remove removes only one
                            // occurrence.
                            ctx.IsRegistered = true;
                            this._registeredClientList.Add(ctx);
                            Logger.Instance.Info(ClassName, "ParseChannelMessageV2", "New Client: {0} is Registered", clientType.ToString());
                            // The called method has an empty body.
                            this.SetEventWaitHandle();

                            string ret = JsonConvert.SerializeObject(new RegisterResultData { Result = true, ResultCode = 0 });
                            ChannelServer.Instance.ResponseMessage(ctx, ret, serialnum);
                        }
                    }
                }
                else if (ctx.ClientType == ClientType.None)
                {
                    // 如果还未注册过来,则不处理客户请求
                    ChannelServer.Instance.ReleaseClientContext(ctx);
                    // Traffic from a context that never registered makes the server release that
                    // context; returning here skips the End log.
                    return;
                }
                else
                {
                    // Only contexts whose ClientType is not None reach here, so subscribers always
                    // see a concrete client type.
                    this.MessageEventV2?.Invoke(ctx.ClientType, message, serialnum);
                }
                Logger.Instance.Info(ClassName, "ParseChannelMessageV2", "End", null);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ParseChannelMessageV2", "Exception: " + ex.Message, null);
            }
        }

        /// <summary>
        /// Only Disconnect changes any state; every other event is ignored.
        /// </summary>
        private void OnChannelNotifyEvent(ChannelEvent evt, object data)
        {
            switch (evt)
            {
                case ChannelEvent.Started:
                    {
                        break;
                    }
                case ChannelEvent.Connect:
                    {
                        break;
                    }
                case ChannelEvent.Disconnect:
                    {
                        // A client that has gone no longer receives messages.
                        lock (this._registeredClientList)
                        {
                            // data is cast with as, so anything that is not a ClientContext
                            // becomes null and no registered context is removed.
                            this._registeredClientList.Remove(data as ClientContext);
                        }
                        break;
                    }
                case ChannelEvent.ServerCreateWorkerFailed:
                    {
                        break;
                    }
                case ChannelEvent.ClientWaitServer:
                    {
                        break;
                    }
                case ChannelEvent.ClientConnected:
                    {
                        break;
                    }
            }
        }

        private void SetEventWaitHandle()
        {
        }

        private void ResetEventWaitHandle()
        {
        }
        #endregion 与客户端上下文相关-------------------------------

        #region [Lunch And Send messages]

        /// <summary>
        /// Log the message for the assistant client
        /// </summary>
        /// <param name="message"></param>
        /// <param name="callback"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool LaunchAndSendMessage(string message, MessageCallback callback = null, string parameter = null)
        {
            // Only logs and returns true, so the start-event methods above report success whenever
            // they reach this call.
            Logger.Instance.Info(ClassName, "LaunchAndSendMessage", "(Assistant) Send thread start with message: {0}", message);
            return true;
        }

        private void LaunchAndSendMsg_Assistant(string data)
        {
            Logger.Instance.Info(ClassName, "LaunchAndSendMsg_Assistant", "begin: {0}", "");

            // Takes the assistant lock with an empty body, so concurrent callers only wait on each
            // other.
            lock (this._client_Assistant_Mutex)
            {
            }
        }
        #endregion [Launch application and send message]
    }
}
