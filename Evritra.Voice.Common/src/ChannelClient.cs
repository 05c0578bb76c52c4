/*
 * Connects to a service over a named pipe, frames each UTF-8 JSON message with a
 * ChannelPackageHeader, and matches replies to requests by serial number. StartChannel connects
 * the single shared instance, starts a chain of asynchronous reads and registers the client type;
 * registration blocks until the service answers or a timer expires. The send methods store reply
 * callbacks in a serial-keyed table, each with a one-shot timeout timer. NamedPipeReadCallback
 * rebuilds frames from a byte cache and routes them: incoming requests go to ChannelMessageEvent,
 * and responses go to the matching stored callback. The pipe stream, _channelState and the
 * callback table are shared by the caller, read-callback and timer threads.
 */
using System;
using System.IO.Pipes;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Evritra.Voice.DataModels;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
    /*
     * 本模块主要通过NamePipe Client来实现与Service的通讯。
     * 每次QS都会建立一个配置在注册表的pipe name。
     * 
     * 建立连接后根据header定义来解析数据。 
     * NamedpipeState:
     * Disonnect - 断开
     * Connected - 连接
     * Registerd - 注册
     */

    public class ChannelClient
    {
        private static string ClassName = typeof(ChannelClient).Name;

        /// <summary>
        /// Used only while the first instance is created in Instance.
        /// </summary>
        private static object _sLock = new object();
        private static ChannelClient _sInstance = null;
        /// <summary>
        /// Used as the pipe name when StartChannel is called with isRandomName false, and otherwise
        /// passed as the key to RegistryManager.GetNamedpipeName; StartChannel overwrites it with
        /// the resolved name, so later calls compare against the last name actually used.
        /// </summary>
        private string _pipeName = "ThinkPlus Meeting Assistantmessagepipe";

        public const int READ_BUFFER_SIZE = 4096;
        private NamedPipeClientStream _namedPipeClient = null;

        private ChannelState  _channelState = ChannelState.Disconnect;
        private ClientType _clientType;
        /// <summary>
        /// Each BeginRead fills this buffer; its bytes are appended to _readCache before the next
        /// BeginRead reuses it.
        /// </summary>
        private byte[] _readBuffer = new byte[READ_BUFFER_SIZE];
        /// <summary>
        /// Holds bytes across reads until a whole header-plus-content frame is present; a partial
        /// frame stays at the front for the next read.
        /// </summary>
        public List<byte> _readCache = new List<byte>();
        /// <summary>
        /// Pending reply callbacks keyed by serial number; the dictionary itself is the lock shared
        /// by PushCallback, PopupCallback and OnSendMessageTimer.
        /// </summary>
        private Dictionary<UInt16, MessageCallbackItem> _messageCbList = null;
        /// <summary>
        /// Last serial handed out; PushCallback keeps values in 1..254, because serial 0 marks a
        /// message that expects no reply.
        /// </summary>
        private UInt16 _lastSerialnum = 0x01;
        /// <summary>
        /// Stops two StartChannel calls from creating the pipe or starting two read loops at the
        /// same time.
        /// </summary>
        private object _startLock = new object();

        /// <summary>
        /// Unmanaged size of the header struct, i.e. how many leading bytes of each frame GetHeader
        /// parses.
        /// </summary>
        public static int HEADER_SIZE = Marshal.SizeOf(typeof(ChannelPackageHeader));

        private ChannelClient()
        {
            _messageCbList = new Dictionary<UInt16, MessageCallbackItem>();
        }

        ~ChannelClient()
        {
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static ChannelClient Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ChannelClient();
                        }
                    }
                }
                return _sInstance;
            }
        }

        public ChannelState State
        {
            get
            {
                return _channelState;
            }
        }

        /// <summary>
        /// Raised on the pipe read thread for each incoming Request frame, with its UTF-8 text and
        /// serial; the handler passes that serial to ResponseMessage to answer.
        /// </summary>
        public event ChannelMessageEventHandle ChannelMessageEvent;
        /// <summary>
        /// Raised on every state change; it carries the RegisterResultData only on successful
        /// registration and null otherwise.
        /// </summary>
        public event ChannelStateEventHandle ChannelNotifyEvent;

        /// <summary>
        /// 连接到Namedpipe, 一次连接后，只需要注册就可以通讯。
        /// 目前是一个App一条通路。
        /// </summary>
        /// <param name="clientType"></param>
        /// <param name="isRandomName">使用默认规则随机生成命名管道的名字，并把名字写进注册表。</param>
        /// <returns></returns>
        public bool StartChannel(ClientType clientType, bool isRandomName = true)
        {
            Logger.Instance.Info(ClassName, "StartChannel", " Begin and _channelState is {0} ", _channelState);
            lock (_startLock)
            {
                _clientType = clientType;

                // With isRandomName false the current _pipeName is kept, so the stream below is
                // recreated only when it is null.
                string namedpipeName = _pipeName;
                if (isRandomName == true)
                {
                    namedpipeName = RegistryManager.GetNamedpipeName(_pipeName);
                    Logger.Instance.Info(ClassName, "StartChannel", "New namedpipe name=" + namedpipeName);
                }

                try
                {
                    if (_namedPipeClient == null || !string.Equals(_pipeName, namedpipeName))
                    {
                        _pipeName = namedpipeName;
                        _namedPipeClient = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                        Logger.Instance.Info(ClassName, "StartChannel", "Create NamePipeClient with pipeName:" + _pipeName);
                    }

                    /* 连接 */
                    if (!_namedPipeClient.IsConnected)
                    {
                        // Waits up to 2000 ms; a timeout throws, and the catch turns that into a
                        // false result.
                        _namedPipeClient.Connect(2000);
                    }

                    /* 连接成功， 则启动接收线程， 并注册客户端 */
                    if (_namedPipeClient.IsConnected)
                    {
                        // The read loop starts only from Disconnect or Exit; in Connected or
                        // Registered a BeginRead is already pending, and a second one would write
                        // into the same shared buffer.
                        if (_channelState == ChannelState.Disconnect || _channelState == ChannelState.Exit)
                        {
                            _namedPipeClient.BeginRead(_readBuffer, 0, READ_BUFFER_SIZE, new AsyncCallback(NamedPipeReadCallback), null);
                        }

                        // A repeated start on a registered channel returns without sending another
                        // register request.
                        if (_channelState == ChannelState.Registered)
                        {
                            Logger.Instance.Info(ClassName, "StartChannel", " end and already be registered.");
                            return true;
                        }

                        _channelState = ChannelState.Connected;
                        ChannelNotifyEvent?.Invoke(_channelState, null);

                        // Blocks, still holding _startLock, until the service answers or the 10 s
                        // timeout fires; on failure RegisterClient itself stops the channel and
                        // notifies.
                        bool isRegister = RegisterClient(false);
                        Logger.Instance.Info(ClassName, "StartChannel", " end and result is {0}", isRegister.ToString());

                        return isRegister;
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, "StartChannel", e.Message);
                }

                Logger.Instance.Info(ClassName, "StartChannel", " end and result is false");

                return false;
            }
        }

        /// <summary>
        /// 断开命名管道连接
        /// </summary>
        /// <param name="bExit">true: 后面不重新连接</param>
        public void StopChannel(bool bExit = false)
        {
            // After the field is set to null, a read callback that completes later returns at its
            // null check and does not re-arm.
            if (_namedPipeClient != null)
            {
                _namedPipeClient.Dispose();
                _namedPipeClient = null;

            }

            // Both Exit and Disconnect let a later StartChannel begin a new read loop; only the
            // reported state differs.
            if (bExit == true)
            {
                _channelState =  ChannelState.Exit;
            }
            else
            {
                _channelState = ChannelState.Disconnect;
            }
            
            Logger.Instance.Info(ClassName, "StopSocket", "end");
        }

        /// <summary>
        /// 向Service注册Client参数
        /// </summary>
        /// <returns></returns>
        public bool RegisterClient(bool encrypt = false)
        {
            bool ret = false;
            // Every path sets this event: the reply callback (on a response or a timeout), the
            // not-connected branch, or the catch, so WaitOne below returns at the latest when the
            // 10000 ms timer fires.
            AutoResetEvent autoEvent = new AutoResetEvent(false);

            // The payload tells the service which ClientType is connecting; the type was stored by
            // StartChannel.
            ContentData content = new ContentData() { Name = ClassName, Content = _clientType , ContentType = typeof(ClientType)};
            ClientMessage registerMessage = new ClientMessage{Msg = "Connect", Command = "Connect_Register", Content = content };
            string registerMsgText = JsonConvert.SerializeObject(registerMessage);
            try
            {

                Logger.Instance.Info(ClassName, "RegisterClient", "begin and message is {0}", registerMsgText);

                if (_namedPipeClient != null && _namedPipeClient.IsConnected)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(registerMsgText);
                    // The lambda runs on the read thread or the timer thread and sets ret through
                    // the closure before it releases autoEvent, so ret is final when WaitOne
                    // returns.
                    UInt16 serialNum = PushCallback((MsgFinishReason reason, string response) =>
                    {
                        if (reason == MsgFinishReason.Complete)
                        {
                            RegisterResultData resultObj = null;
                            if (MessageParser.ParseStringToObject<RegisterResultData>(response, out resultObj))
                            {
                                if (resultObj != null)
                                {
                                    // Registration succeeds only when the reply parses, reports
                                    // version "2.0" and has Result true; anything else, including
                                    // a timeout (reason Error), leaves ret false.
                                    if (resultObj.Version.Equals("2.0", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if(resultObj.Result == true)
                                        {
                                            _channelState = ChannelState.Registered;
                                            ChannelNotifyEvent?.Invoke(_channelState, resultObj);
                                            ret = true;
                                        }
                                    }
                                }
                            }
                        }
                        autoEvent.Set();
                    }, 10000);

                    byte requestType = (byte)PackageType.Request;
                    if (encrypt)
                    {
                        requestType = (byte)PackageType.RequestEncrypt;
                    }

                    byte[] registerPackage = ChannelPackage.PackageBuffer(requestType, serialNum, buffer, buffer.Length);

                    // The returned task is not awaited, so the write is only started here; the
                    // reply arrives later through NamedPipeReadCallback.
                    _namedPipeClient.WriteAsync(registerPackage, 0, registerPackage.Length);

                }
                else
                {
                    autoEvent.Set();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "RegisterClient", "Exception : " + e.Message);
                autoEvent.Set();
            }
            // Blocks the caller for up to the 10000 ms timeout given to PushCallback.
            autoEvent.WaitOne();

            if (!ret)
            {
                //注册失败后，关闭channel，等待连接
                StopChannel();
                ChannelNotifyEvent?.Invoke(_channelState, null);
            }
            return ret;
        }

        /// <summary>
        /// 发送请求消息，异步获取响应数据
        /// </summary>
        /// <param name="message"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool SendMessage(string message, MessageCallback callback = null, bool encrypt = false)
        {
            try
            {
                Logger.Instance.Info(ClassName, "SendMessage", "begin and message is {0}", message);

                // CheckChannel logs and returns true, so the connection test below decides the
                // result.
                if (!CheckChannel())
                {
                    Logger.Instance.Error(ClassName, "SendMessage", "Check channel false");
                    return false;
                }

                if (_namedPipeClient != null && _namedPipeClient.IsConnected)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(message);
                    // Serial 0 marks a fire-and-forget request; PopupCallback ignores serial 0, so
                    // any response sent to it is dropped.
                    UInt16 serialNum = 0;
                    if(callback != null)
                    {
                        serialNum = PushCallback(callback, 10000);
                    }

                    byte requestType = (byte)PackageType.Request;
                    if (encrypt)
                    {
                        requestType = (byte)PackageType.RequestEncrypt;
                    }

                    byte[] package = ChannelPackage.PackageBuffer(requestType, serialNum, buffer, buffer.Length);

                    // Returning true means the frame was handed to WriteAsync, not that it was
                    // written or answered.
                    _namedPipeClient.WriteAsync(package, 0, package.Length);

                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "SendMessage", "Exception : " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// 响应回复
        /// </summary>
        /// <param name="message">响应消息</param>
        /// <param name="serialnum">请求消息对应的序列号</param>
        /// <returns></returns>
        public bool ResponseMessage(string message, UInt16 serialnum, bool encrypt = false)
        {
            Logger.Instance.Info(ClassName, "ResponseMessage", "Begin and Message is : {0}", message);

            try
            {
                // No callback is registered here; the caller's serialnum goes out unchanged so the
                // service can match this response to its own request.
                if (_namedPipeClient != null && _namedPipeClient.IsConnected)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(message);

                    byte responseType = (byte)PackageType.Response;
                    if (encrypt)
                    {
                        responseType = (byte)PackageType.ResponseEncrypt;
                    }

                    byte[] package = ChannelPackage.PackageBuffer(responseType, serialnum, buffer, buffer.Length);

                    _namedPipeClient.WriteAsync(package, 0, package.Length);

                    Logger.Instance.Info(ClassName, "ResponseMessage", "End");
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "ResponseMessage", "Exception : " + e.Message);
            }
           
            return false;
            
        }

        /// <summary>
        /// 发送语音请求
        /// </summary>
        /// <param name="message">请求参数</param>
        /// <param name="callback">StopTTS返回RequestStop</param>
        /// <param name="dueTime">流程超时，单位ms</param>
        /// <returns></returns>
        public bool SendTextSpeech(string message, MessageCallback callback = null, int dueTime = 5000, bool encrypt = false)
        {
            try
            {
                Logger.Instance.Info(ClassName, "SendTextSpeech", "begin and message is {0}", message);

                if (!CheckChannel())
                {
                    Logger.Instance.Error(ClassName, "SendTextSpeech", "Check channel false");
                    return false;
                }

                if (_namedPipeClient != null && _namedPipeClient.IsConnected)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(message);

                    UInt16 serialNum = 0;
                    if (callback != null)
                    {
                        // dueTime replaces the fixed 10000 ms used by SendMessage, so it sets how
                        // long a speech flow may run before the callback receives Error.
                        serialNum = PushCallback(callback, dueTime);
                    }
                    byte reqeustType = 0;
                    if (encrypt)
                    {
                        reqeustType = (byte)PackageType.RequestEncrypt;
                    }
                    byte[] package = ChannelPackage.PackageBuffer(reqeustType, serialNum, buffer, buffer.Length);

                    _namedPipeClient.WriteAsync(package, 0, package.Length);

                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "SendTextSpeech", "Exception : " + e.Message);
            }

            return false;
        }

        /* read message callback */
        private void NamedPipeReadCallback(IAsyncResult ar)
        {
            try
            {
                // StopChannel sets this field to null, so a read that completes after a stop ends
                // here and the loop stops.
                if (_namedPipeClient == null)
                {
                    Logger.Instance.Warn(ClassName, "NamedPipeReadCallback", "_namedPipeClient is null");
                    return;
                }

                if (!_namedPipeClient.IsConnected)
                {
                    Logger.Instance.Warn(ClassName, "NamedPipeReadCallback", "disconnectted");
                    return;
                }

                int recvLength = _namedPipeClient.EndRead(ar);
                Logger.Instance.Debug(ClassName, "NamedPipeReadCallback", "Recv data {0}", recvLength);
                // Zero bytes means the server closed its end; the state becomes Disconnect, and
                // listeners are told so they can call StartChannel again.
                if (recvLength <= 0)
                {
                    //recv 0 bytes ， tcp close
                    Logger.Instance.Info(ClassName, "NamedPipeReadCallback", "remote tcp close");
                    StopChannel();
                    ChannelNotifyEvent?.Invoke(_channelState, null);
                    return;
                }

                _readCache.AddRange(_readBuffer.Take(recvLength));

                // The test is strictly greater because a frame needs at least one content byte;
                // contentLength 0 is rejected below.
                while (_readCache.Count > HEADER_SIZE)
                {
                    /* 抽取数据头部 */
                    byte[] headerBuffer = new byte[HEADER_SIZE];
                    _readCache.CopyTo(0, headerBuffer, 0, headerBuffer.Length);
                    ChannelPackageHeader header = ChannelPackage.GetHeader(headerBuffer);
                    // A bad header means the cache no longer starts at a frame boundary, so all
                    // buffered bytes are discarded rather than searched for the next frame.
                    if (header.flag != 0x37 || header.contentLength <= 0)
                    {
                        Logger.Instance.Error(ClassName, "NamedPipeReadCallback", "can't found header in cache");
                        _readCache.Clear();
                        break;
                    }

                    // Example: with contentLength 100 and HEADER_SIZE+60 bytes cached the loop
                    // waits; once HEADER_SIZE+150 are cached, HEADER_SIZE+100 are taken as one
                    // frame and 50 stay as the start of the next.
                    if (_readCache.Count < (HEADER_SIZE + header.contentLength))
                    {
                        //不足一个package，继续读取
                        break;
                    }
                    byte[] packageBuffer = new byte[HEADER_SIZE + header.contentLength];
                    _readCache.CopyTo(0, packageBuffer, 0, packageBuffer.Length);
                    _readCache.RemoveRange(0, packageBuffer.Length);

                    /* 解包package */
                    byte[] message = ChannelPackage.UnpackageBuffer(header, packageBuffer);
                    // A frame that fails to unpack also clears the cache, because the bytes after
                    // it cannot be trusted to start a frame.
                    if(message == null)
                    {
                        Logger.Instance.Error(ClassName, "NamedPipeReadCallback", "Unpackage Error");
                        _readCache.Clear();
                        break;
                    }

                    /* 分发消息 */
                    switch ((PackageType)header.type)
                    {
                        case PackageType.Request:
                        case PackageType.RequestEncrypt:
                            if (ChannelMessageEvent != null)
                            {

                                string msgStr = UTF8Encoding.UTF8.GetString(message, 0, message.Length);
                                ChannelMessageEvent(msgStr, header.serialnum);
                            }
                            break;

                        case PackageType.Response:
                        case PackageType.ResponseEncrypt:
                            {
                                // Returns null when the serial is 0 or a timeout already removed
                                // the entry; such a late response is dropped.
                                MessageCallback callback = PopupCallback(header.serialnum);
                                if (callback != null)
                                {
                                    string response = UTF8Encoding.UTF8.GetString(message, 0, message.Length);
                                    callback(MsgFinishReason.Complete, response);
                                }
                                break;
                            }

                    }


                }
                

                // The read is re-armed only after the cache is processed, so one read is pending
                // at a time; the early returns above skip this and end the loop.
                _namedPipeClient.BeginRead(_readBuffer, 0, READ_BUFFER_SIZE, new AsyncCallback(NamedPipeReadCallback), null);
            }
            catch (Exception e)
            {
                Logger.Instance.Warn(ClassName, "NamedPipeReadCallback", "Exception {0}", e.Message);
                // Any failure in parsing or dispatch stops the channel, so the caller must
                // StartChannel again.
                StopChannel();
                ChannelNotifyEvent?.Invoke(_channelState, null);
            }
        }

        /// <summary>
        /// Returns 0 without tracking when the callback is null; otherwise returns the serial to
        /// put in the outgoing header.
        /// </summary>
        private ushort PushCallback(MessageCallback callbak, int dueTime = 10000)
        {
            if (_messageCbList == null || callbak == null)
            {
                return 0;
            }

            lock (_messageCbList)
            {
                MessageCallbackItem item;
                // Example: after 254 the increment gives 255, which is reset to 1; 0 is also
                // mapped to 1 so it is never handed out.
                _lastSerialnum++;
                if (_lastSerialnum >= 0xff || _lastSerialnum == 0x00)
                {
                    Logger.Instance.Info(ClassName, "PushCallback", "serial number is 0xff");
                    _lastSerialnum = 0x01;
                }
                // Probes upward from the candidate for a free serial; a serial stays taken until
                // its reply or its timeout removes it.
                do
                {
                    if (!_messageCbList.ContainsKey(_lastSerialnum))
                    {
                        item = new MessageCallbackItem();
                        item.Callback = callbak;
                        // One-shot timer (period -1) with the serial as state; if it fires before
                        // a reply, OnSendMessageTimer removes the entry and reports Error.
                        item.OverTimer = new Timer(new TimerCallback(OnSendMessageTimer), _lastSerialnum, dueTime, -1);
                        _messageCbList.Add(_lastSerialnum, item);

                        Logger.Instance.Info(ClassName, "PushCallback", String.Format("Add Msg callback {0}", _lastSerialnum));
                        return _lastSerialnum;
                    }
                    _lastSerialnum += 1;
                } while (_lastSerialnum < 0xff);

                // Reached when no serial from the candidate up to 254 is free; every pending
                // callback is failed with Error and the table restarts at serial 1.
                Logger.Instance.Error(ClassName, "PushCallback", "Callback list overflow, empty list.");
                foreach (MessageCallbackItem val in _messageCbList.Values)
                {
                    val.OverTimer.Dispose();
                    val.Callback?.Invoke(MsgFinishReason.Error, null);
                }
                _messageCbList.Clear();
                _lastSerialnum = 0x01;

                /* 接上流程，新建一条消息记录 */
                item = new MessageCallbackItem();
                item.Callback = callbak;
                item.OverTimer = new Timer(new TimerCallback(OnSendMessageTimer), _lastSerialnum, dueTime, -1);
                _messageCbList.Add(_lastSerialnum, item);


                return _lastSerialnum;

            }
        }

        private bool CheckChannel()
        {
            Logger.Instance.Info(ClassName, "CheckChannel", "bebgin ");
            return true;
        }

        /// <summary>
        /// Removes the entry and disposes its timer under the same lock as OnSendMessageTimer, so a
        /// reply and a timeout for one serial cannot both invoke the callback.
        /// </summary>
        private MessageCallback PopupCallback(UInt16 serialnum)
        {
            if (_messageCbList == null || serialnum == 0)
            {
                return null;
            }

            lock (_messageCbList)
            {
                if (_messageCbList.ContainsKey(serialnum))
                {
                    MessageCallbackItem item = _messageCbList[serialnum];
                    _messageCbList.Remove(serialnum);
                    item.OverTimer.Dispose();
                    return item.Callback;
                }
            }
            return null;
        }

        private void OnSendMessageTimer(Object obj)
        {
            try
            {

                lock (_messageCbList)
                {
                    // Converts back the serial boxed as timer state in PushCallback.
                    ushort serialNumber = Convert.ToUInt16(obj);
                    if (_messageCbList.ContainsKey(serialNumber))
                    {
                        MessageCallbackItem item = _messageCbList[serialNumber];
                        item.OverTimer.Dispose();
                        _messageCbList.Remove(serialNumber);
                        // The callback runs while the lock is held, so other threads cannot push
                        // or pop callbacks until it returns.
                        item.Callback?.Invoke(MsgFinishReason.Error, null);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "OnSendMessageTimer", "OnSendMessageTimer : Exception: " + e.Message);
            }           
        }


        /// <summary>
        /// Drops all subscribers of both events, so no further state or message notifications are
        /// delivered.
        /// </summary>
        private void RemoveAllEvent()
        {
            if(ChannelNotifyEvent != null)
            {
                ChannelNotifyEvent = null;
            }

            if (ChannelMessageEvent != null)
            {
                ChannelMessageEvent = null;
            }
        }

    }
}
