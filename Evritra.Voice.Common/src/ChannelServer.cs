/*
 * Runs a single-instance Windows named-pipe server that serves one client at a time and exchanges
 * framed UTF-8 messages with it. StartChannel picks the pipe name and starts a background thread.
 * Each pass of that thread creates a pipe instance, begins an asynchronous wait for a connection,
 * then blocks on _namedPipeListenDone until the client list empties or the channel stops. Each
 * connection's asynchronous read loop cuts frames out of ReadCache: requests go to
 * ChannelMessageEvent with their serial number, and responses complete the callback SendMessage
 * registered under that number. Pending callbacks sit in _messageCbList, each with a 10-second
 * timer that fails it if no response arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Evritra.Voice.Common
{//客户端连接事件处理
    /// <summary>
    /// Process-wide singleton reached through Instance; the constructor has no access modifier, so
    /// it is private and only Instance creates it.
    /// </summary>
    public class ChannelServer
    {
        private static string ClassName = typeof(ChannelServer).Name;
        /// <summary>
        /// Guarded by _sLock in Instance so concurrent first calls share one object.
        /// </summary>
        private static ChannelServer _sInstance = null;
        private static object _sLock = new object();

        /// <summary>
        /// Passed as the pipe's maximum instance count, so only one instance of this name can exist
        /// at a time; the accept loop waits for the current client to leave before creating the
        /// next.
        /// </summary>
        public const int MaxServer = 1;
        /// <summary>
        /// Used as the pipe's in and out buffer size and as the byte count of every read after the
        /// first; it equals ClientContext.MAX_BUFFER_SIZE, the length of readBuffer.
        /// </summary>
        public const int MaxBufferSize = 4096;
#pragma warning disable
        /// <summary>
        /// Marshalled size of the frame header; each frame is HEADER_SIZE header bytes followed by
        /// contentLength content bytes.
        /// </summary>
        private static int HEADER_SIZE = Marshal.SizeOf(typeof(ChannelPackageHeader));
#pragma warning restore

        /// <summary>
        /// UpdateListener keeps only the newest pipe instance here, and ReleaseListenser disposes
        /// what is left when the channel stops.
        /// </summary>
        private List<ServerListener> _currentListener;
        /// <summary>
        /// CollectionChanged on this list wakes the accept loop whenever the last client is
        /// removed.
        /// </summary>
        private ObservableCollection<ClientContext> _clientContexts;
        /// <summary>
        /// Moves unstart to starting in StartChannel, starting to started once the first pipe
        /// instance exists, and back to unstart in StopChannel.
        /// </summary>
        private NamedPipeServerState _namedPipeServerState;
        /// <summary>
        /// Volatile because StopChannel writes it while the listen thread and the pipe callbacks
        /// read it on other threads.
        /// </summary>
        private volatile bool _isNamedPipeServerExit;
        /// <summary>
        /// Manual-reset event that ends one pass of the accept loop; it is Reset at the start of
        /// each pass and Set by StopChannel or when the client list becomes empty.
        /// </summary>
        private EventWaitHandle _namedPipeListenDone;
        /// <summary>
        /// Used unchanged when StartChannel is called with isRandomName false.
        /// </summary>
        private string _pipeName = "ThinkPlus Meeting Assistantmessagepipe";

        //最大回调次数65535
        private Dictionary<ushort, MessageCallbackItem> _messageCbList;
        /// <summary>
        /// PushCallback increments before use, so starting at 1 makes the first callback's serial
        /// 2. Serial 0 is reserved to mean no callback.
        /// </summary>
        private ushort _lastSerialnum;

        /// <summary>
        /// Raised with Started or Stopped and a null context, and with Connect or Disconnect and
        /// the client's context.
        /// </summary>
        public event ChannelNotifyEventHandler ChannelNotifyEvent;
        /// <summary>
        /// Raised on the thread pool with the client, the request text and its serial number; a
        /// handler replies by passing that serial to ResponseMessage.
        /// </summary>
        public event ChannelMessageEventHandler ChannelMessageEvent;

        ChannelServer()
        {
            _namedPipeServerState = NamedPipeServerState.unstart;
            _namedPipeListenDone = new EventWaitHandle(false, EventResetMode.ManualReset);

            _currentListener = new List<ServerListener>();
            _clientContexts = new ObservableCollection<ClientContext>();
            _clientContexts.CollectionChanged += ClientContexts_CollectionChanged;

            _messageCbList = new Dictionary<ushort, MessageCallbackItem>();
            _lastSerialnum = 1;
        }

        /// <summary>
        /// Fires on every Add, Remove and Clear. Only a count below one sets the event, so adding a
        /// client never wakes the accept loop.
        /// </summary>
        private void ClientContexts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_clientContexts.Count < 1)
            {
                _namedPipeListenDone.Set();
            }
        }

        /// <summary>
        /// The flag is false until StopChannel runs, so this also stops an instance that was never
        /// started.
        /// </summary>
        ~ChannelServer()
        {
            if (_isNamedPipeServerExit == false)
            {
                StopChannel();
            }
        }

        /// <summary>
        /// The outer null check avoids locking on every access. The inner check stops a second
        /// thread that also saw null from creating another instance.
        /// </summary>
        public static ChannelServer Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ChannelServer();
                        }
                    }
                }

                return _sInstance;
            }
        }

        /// <summary>
        /// Returns false and does nothing while starting or started. Otherwise it returns true once
        /// the listen thread is launched, before any pipe exists; Started arrives later from that
        /// thread. With isRandomName, a new GUID string becomes the pipe name only if
        /// RegistryManager.SetNamedpipeName accepts it. If not, the name is whatever
        /// RegistryManager.GetNamedpipeName returns for the current one.
        /// </summary>
        public bool StartChannel(bool isRandomName = true)
        {
            if (_namedPipeServerState == NamedPipeServerState.started 
                || _namedPipeServerState == NamedPipeServerState.starting)
            {
                Logger.Instance.Warn(ClassName, "StartChannel", "NamedPipServer has start");
                return false;
            }

            if (isRandomName)
            {
                Guid guid = Guid.NewGuid();
                string name = guid.ToString();

                if (RegistryManager.SetNamedpipeName(name))
                {
                    Logger.Instance.Info(ClassName, "StartChannel", $"New namedpipe name={name}.");
                    _pipeName = name;
                }
                else
                {
                    _pipeName = RegistryManager.GetNamedpipeName(_pipeName);
                }
            }

            // Both are set before the thread starts: the loop runs only while the flag is false,
            // and its first pass promotes starting to started.
            _namedPipeServerState = NamedPipeServerState.starting;
            _isNamedPipeServerExit = false;
            // A background thread, so a listener still blocked in WaitOne does not keep the
            // process alive.
            var thread = new Thread(AcceptClientProc) {Name = "NamedPipeListen", IsBackground = true};
#pragma warning disable
            thread.Start();
#pragma warning restore

            return true;
        }

        /// <summary>
        /// The exit flag is set first, so AcceptClientCallback ignores any connection wait that
        /// completes after this point. Set then releases the listen thread from WaitOne so its loop
        /// ends and raises Stopped. Listener instances are disposed before client streams.
        /// </summary>
        public void StopChannel()
        {
            _isNamedPipeServerExit = true;
            _namedPipeListenDone.Set();

            ReleaseListenser();
            RemoveAllClientContext();

            _namedPipeServerState = NamedPipeServerState.unstart;

            Logger.Instance.Info(ClassName, "StopChannel", "NamedPipServer end");
        }

        /// <summary>
        /// Encodes message as UTF-8, wraps it in a Request or RequestEncrypt frame and starts an
        /// asynchronous write; encrypt only picks the type passed to ChannelPackage.PackageBuffer.
        /// With a callback, the frame carries a serial from PushCallback, and the callback later
        /// gets the matching response (Complete) or Error after 10 seconds. Without one the serial
        /// is 0, and any reply is only logged. Returns true once the write is started, false for a
        /// null ctx or an exception.
        /// </summary>
        public bool SendMessage(ClientContext ctx, string message, MessageCallback callback = null, bool encrypt = false)
        {
            try
            {
                if (ctx == null)
                {
                    Logger.Instance.Error(ClassName, "SendMessage", "device is NULL");
                    return false;
                }

                // Locking on the context means only one thread at a time builds a frame and starts
                // its write on this client. ResponseMessage takes the same lock.
                lock (ctx)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(message);
                    ushort serialnum = 0;

                    if (callback != null)
                    {
                        serialnum = PushCallback(callback);
                    }

                    Logger.Instance.Debug(ClassName, "SendMessage", 
                        $"serialnum {serialnum}, message {message}");

                    byte type = (byte)(encrypt ? PackageType.RequestEncrypt : PackageType.Request);
                    byte[] message_buffer = ChannelPackage.PackageBuffer(type, serialnum, buffer, buffer.Length);
                    Logger.Instance.Debug(ClassName, "SendMessage", $"buffer len [{message_buffer.Length}]");

#pragma warning disable
                    ctx.Client.WriteAsync(message_buffer, 0, message_buffer.Length);
#pragma warning restore
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "SendMessage", "Send Message Exception : " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Sends a Response or ResponseEncrypt frame with the caller's serialnum, normally the one
        /// ChannelMessageEvent supplied with the request. Unlike SendMessage, it also returns false
        /// when ctx.Client is null, as it is after RemoveClientContext.
        /// </summary>
        public bool ResponseMessage(ClientContext ctx, string message, ushort serialnum, bool encrypt = false)
        {
            try
            {
                if (ctx == null || ctx.Client == null)
                {
                    Logger.Instance.Error(ClassName, "ResponseMessage", "device is NULL");
                    return false;
                }

                lock (ctx)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(message);
                    byte type = (byte)(encrypt ? PackageType.ResponseEncrypt : PackageType.Response);
                    byte[] message_buffer = ChannelPackage.PackageBuffer(type, serialnum, buffer, buffer.Length);
                    Logger.Instance.Debug(ClassName, "ResponseMessage", $"buffer len [{message_buffer.Length}]");

#pragma warning disable
                    ctx.Client.WriteAsync(message_buffer, 0, message_buffer.Length);
#pragma warning restore
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ResponseMessage", "Exception : " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Closes and forgets one client; dropping the last one wakes the accept loop so a new pipe
        /// instance is offered. Returns false if ctx was not listed.
        /// </summary>
        public bool ReleaseClientContext(ClientContext ctx)
        {
            return RemoveClientContext(ctx);
        }

        /// <summary>
        /// Listen-thread body. Each pass builds a pipe instance, starts waiting for a connection
        /// and blocks until _namedPipeListenDone is set. The loop then builds the next instance, or
        /// leaves after StopChannel and raises Stopped.
        /// </summary>
        private void AcceptClientProc(object data)
        {
            Logger.Instance.Info(ClassName, "AcceptClientProc", "Listen started");

            int exception_count = 0;

            while (!_isNamedPipeServerExit)
            {
                try
                {
                    Logger.Instance.Info(ClassName, "AcceptClientProc", "Start NamedPipeServerStream");
                    // Reset is needed because the previous pass ended with the event set; left
                    // set, WaitOne would return at once and the loop would spin.
                    _namedPipeListenDone.Reset();

                    // Authenticated users may read, write, create new instances and read
                    // permissions.
                    var pipe_access_rule = new PipeAccessRule(
                        new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                        PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadPermissions,
                        AccessControlType.Allow);
                    var pipe_security = new PipeSecurity();
                    pipe_security.SetAccessRule(pipe_access_rule);
                    // The deny entry for the Network SID blocks reading for network logons, even
                    // though they are also authenticated users.
                    var pipe_access_rule_network = new PipeAccessRule(
                        new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
                        PipeAccessRights.Read,
                        AccessControlType.Deny);
                    pipe_security.AddAccessRule(pipe_access_rule_network);

                    // Byte mode, because framing comes from the package header; asynchronous,
                    // because connection waits and reads use Begin/End calls.
                    NamedPipeServerStream pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 
                        MaxServer, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 
                        MaxBufferSize, MaxBufferSize, pipe_security, HandleInheritability.None);
                    
                    // Recorded so StopChannel can dispose an instance still waiting for a client.
                    UpdateListener(new ServerListener() { Server = pipeServer });

                    // Only the first instance after StartChannel raises Started; the passes that
                    // follow each departed client do not.
                    if (_namedPipeServerState == NamedPipeServerState.starting)
                    {
                        _namedPipeServerState = NamedPipeServerState.started;
                        ChannelNotifyEvent?.Invoke(ChannelEvent.Started, null);
                    }

                    AsyncCallback callback = new AsyncCallback(AcceptClientCallback);
                    // The instance travels as AsyncState so the callback can end the wait on that
                    // exact stream.
                    pipeServer.BeginWaitForConnection(callback, pipeServer);
                    _namedPipeListenDone.WaitOne();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "AcceptClientProc", "EX : " + ex.Message);

                    // Back-off after a failure: with one client it waits until that client leaves;
                    // otherwise it retries after 10 s up to 5 times, then every 10 min.
                    if (_clientContexts != null && _clientContexts.Count == 1)
                    {
                        _namedPipeListenDone.WaitOne();
                    }
                    else if (exception_count < 5)
                    {
                        exception_count++;
                        _namedPipeListenDone.WaitOne(10 * 1000);
                    }
                    else
                    {
                        _namedPipeListenDone.WaitOne(10 * 60 * 1000);
                    }
                }
            }

            ChannelNotifyEvent?.Invoke(ChannelEvent.Stopped, null);
        }

        /// <summary>
        /// Completes a connection wait: it ends the wait, wraps the stream in a ClientContext,
        /// registers it, raises Connect and starts the read loop. The listen thread keeps blocking
        /// meanwhile, because adding a client does not set _namedPipeListenDone.
        /// </summary>
        private void AcceptClientCallback(IAsyncResult ar)
        {
            try
            {
                if (_isNamedPipeServerExit) //NamedPipe has shutdown,don't do anythink
                {
                    Logger.Instance.Info(ClassName, "AcceptClientCallback", "NamedPipeServer exit");
                    return;
                }

                NamedPipeServerStream server = ar.AsyncState as NamedPipeServerStream;

                if (server == null)
                {
                    Logger.Instance.Error(ClassName, "AcceptClientCallback", "NamedPipeServerStream is NULL");
                    return;
                }

                server.EndWaitForConnection(ar);

                if (server.IsConnected == false)
                {
                    Logger.Instance.Error(ClassName, "AcceptClientCallback", "NamedPipeServerStream.IsConnected=false");
                    return;
                }

                // Id is local time to hundredths of a second, 16 digits. AddClientContext refuses
                // an Id already listed; its result is not checked here, so Connect and reading go
                // ahead either way.
                ClientContext ctx = new ClientContext
                {
                    Client = server,
                    Id=DateTime.Now.ToString("yyyyMMddHHmmssff")
                };

                AddClientContext(ctx);

                ChannelNotifyEvent?.Invoke(ChannelEvent.Connect, ctx);

                // This first read uses the buffer length. NamedPipeReadCallback starts each later
                // read itself, so one outstanding read exists per client.
                ctx.Client.BeginRead(ctx.readBuffer, 0, ctx.readBuffer.Length,
                    new AsyncCallback(NamedPipeReadCallback), ctx);
            }
            catch(OperationCanceledException exCancel)
            {
                Logger.Instance.Info(ClassName, "AcceptClientCallback", 
                    "OperationCanceledException={0}", exCancel.Message);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "AcceptClientCallback", "Exception={0}", ex.Message);
            }
        }

        /// <summary>
        /// Per-client read loop: ends one read, appends the bytes to ReadCache, dispatches every
        /// complete frame, then starts the next read with itself as callback. A zero-byte read or
        /// any exception removes the client and raises Disconnect, which ends the loop for that
        /// client.
        /// </summary>
        private void NamedPipeReadCallback(IAsyncResult ar)
        {
            ClientContext ctx = ar.AsyncState as ClientContext;

            if (ctx == null || ctx.Client == null)
            {
                Logger.Instance.Error(ClassName, "NamedPipeReadCallback", "ClientContext is null");
                return;
            }

            try
            {
                int size = ctx.Client.EndRead(ar);
                Logger.Instance.Debug(ClassName, "NamedPipeReadCallback", "Recv NamedPipe data {0}", size);

                // EndRead returns 0 once the client has closed its end.
                if (size <= 0)
                {
                    Logger.Instance.Info(ClassName, "NamedPipeReadCallback", "client {0} closed", ctx.Name);
                    RemoveClientContext(ctx);
                    ChannelNotifyEvent?.Invoke(ChannelEvent.Disconnect, ctx);
                    return;
                }

                if (size > 0)
                {
                    ctx.ReadCache.AddRange(ctx.readBuffer.Take(size));
                }

                // A header is parsed only when more than HEADER_SIZE bytes are cached. For
                // example, a read holding one whole frame plus half of another dispatches the
                // first. The half stays cached, and the length check breaks out until a later read
                // completes it.
                while (ctx.ReadCache.Count > HEADER_SIZE)
                {
                    byte[] temp_hdr = new byte[HEADER_SIZE];
                    ctx.ReadCache.CopyTo(0, temp_hdr, 0, temp_hdr.Length);
                    ChannelPackageHeader hdr = ChannelPackage.GetHeader(temp_hdr);

                    // A flag other than 55 is treated as a bad frame. The whole cache is discarded
                    // rather than scanned for another header, so parsing restarts with the next
                    // read.
                    if (hdr.flag != 55)
                    {
                        Logger.Instance.Info(ClassName, "NamedPipeReadCallback", "header flag check failed");
                        ctx.ReadCache.Clear();
                        break;
                    }

                    // A content length of zero or less is handled the same way: the cache is
                    // cleared.
                    if (hdr.contentLength <= 0)
                    {
                        Logger.Instance.Error(ClassName, "NamedPipeReadCallback", "can't found header in cache");
                        ctx.ReadCache.Clear();
                        break;
                    }

                    // Example: with contentLength 100 the cache must hold HEADER_SIZE + 100 bytes.
                    // With fewer, everything stays for the next read.
                    if (ctx.ReadCache.Count < HEADER_SIZE + hdr.contentLength)
                        break; //no enough, wait for next

                    byte[] message_buffer = new byte[HEADER_SIZE + hdr.contentLength];
                    ctx.ReadCache.CopyTo(0, message_buffer, 0, message_buffer.Length);
                    // Exactly one frame is removed, so the next iteration starts at the following
                    // header.
                    ctx.ReadCache.RemoveRange(0, message_buffer.Length);

                    // A null result from unpacking discards the cache, like a bad header.
                    byte[] content_buffer = ChannelPackage.UnpackageBuffer(hdr, message_buffer);

                    if (content_buffer == null)
                    {
                        Logger.Instance.Error(ClassName, "NamedPipeReadCallback", "Unpackage Error");
                        ctx.ReadCache.Clear();
                        break;
                    }

                    string msg = Encoding.UTF8.GetString(content_buffer, 0, content_buffer.Length);

                    // Frame types other than the four below are decoded and then dropped without
                    // notice.
                    switch ((PackageType)hdr.type)
                    {
                        case PackageType.Request:
                        case PackageType.RequestEncrypt:
                            if (ChannelMessageEvent != null)
                            {
                                // Handlers run on the thread pool so a slow one does not stall
                                // this read loop. Several requests from one client may therefore
                                // be handled at the same time and finish in any order.
                                Task.Run(() => ChannelMessageEvent(ctx, msg, hdr.serialnum));
                                Logger.Instance.Debug(ClassName, "NamedPipeReadCallback", "Recv Request {0}", msg);
                            }
                            break;

                        case PackageType.Response:
                        case PackageType.ResponseEncrypt:
                            Logger.Instance.Debug(ClassName, "NamedPipeReadCallback", "Recv Response {0}", msg);
                            // Taking the callback also stops its timer. A response arriving after
                            // the timeout finds no entry and is only logged.
                            MessageCallback callback = PopupCallback(hdr.serialnum);

                            if (callback != null)
                            {
                                Task.Run(() => callback(MsgFinishReason.Complete, msg));
                            }
                            else
                            {
                                Logger.Instance.Warn(ClassName, "NamedPipeReadCallback", 
                                    $"Response no callback serialnum {hdr.serialnum}");
                            }
                            break;
                    }
                }

#pragma warning disable
                // The next read fills readBuffer from index 0, so ReadCache must already hold the
                // previous bytes.
                ctx.Client.BeginRead(ctx.readBuffer, 0, MaxBufferSize,
                    new AsyncCallback(NamedPipeReadCallback), ctx);
#pragma warning restore
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn(ClassName, "NamedPipeReadCallback", 
                    "Exception {0} disconnect - {1}", ctx.Name, ex.Message);

                RemoveClientContext(ctx);
                ChannelNotifyEvent?.Invoke(ChannelEvent.Disconnect, ctx);
            }
        }

        /// <summary>
        /// Returns a serial in 1..0xfffe with a pending entry for callbak, or 0 if callbak is null.
        /// The search starts just past the last serial and moves upward.
        /// </summary>
        private ushort PushCallback(MessageCallback callbak)
        {
            if (_messageCbList == null || callbak == null)
            {
                return 0;
            }

            lock (_messageCbList)
            {
                _lastSerialnum++;

                // 0xffff is never issued, and incrementing 0xffff in a ushort wraps to 0. Either
                // value restarts at 1; for example, after 0xfffe the next callback gets 1, or the
                // first free number above it.
                if (_lastSerialnum >= 0xffff || _lastSerialnum == 0)
                {
                    Logger.Instance.Info(ClassName, "PushCallback", "serial number is 0xff");
                    _lastSerialnum = 1;
                }

                // The scan only moves upward from the current number and stops before 0xffff;
                // numbers below the starting point are not revisited in this call.
                do
                {
                    if (!_messageCbList.ContainsKey(_lastSerialnum))
                    {
                        var item = new MessageCallbackItem();
                        item.Callback = callbak;
                        // One-shot 10-second timer; its state is the serial, which
                        // OnSendMessageTimer reads back.
                        item.OverTimer = new Timer(OnSendMessageTimer, _lastSerialnum, 10 * 1000, Timeout.Infinite);

                        _messageCbList.Add(_lastSerialnum, item);
                        Logger.Instance.Info(ClassName, "PushCallback", $"Add Msg callback {_lastSerialnum}");
                        return _lastSerialnum;
                    }

                    _lastSerialnum++;
                } while (_lastSerialnum < 0xffff);

                // No free number was found above the start. Every pending callback is failed with
                // Error on this thread while the lock is held, the table is cleared, and the new
                // callback takes serial 1.
                Logger.Instance.Error(ClassName, "PushCallback", "Callback list overflow, empty list.");

                foreach (MessageCallbackItem item in _messageCbList.Values)
                {
                    item.OverTimer.Dispose();
                    item.Callback?.Invoke(MsgFinishReason.Error, null);
                }

                _messageCbList.Clear();
                _lastSerialnum = 1;

                var citem = new MessageCallbackItem();
                citem.Callback = callbak;
                // This timer also has a 10-second period, but its first tick removes the entry and
                // disposes the timer.
                citem.OverTimer = new Timer(OnSendMessageTimer, _lastSerialnum, 10 * 1000, 10 * 1000);
                _messageCbList.Add(_lastSerialnum, citem);

                return _lastSerialnum;
            }
        }

        /// <summary>
        /// Removes and returns the callback for serialnum, or null for 0 or an unknown serial. This
        /// and OnSendMessageTimer both remove under the same lock, so each callback runs at most
        /// once, either with the response or with the timeout.
        /// </summary>
        private MessageCallback PopupCallback(ushort serialnum)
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

        /// <summary>
        /// Timer-thread handler that fails a pending callback with Error and null content. The
        /// callback runs while _messageCbList is locked.
        /// </summary>
        private void OnSendMessageTimer(object obj)
        {
            try
            {
                lock (_messageCbList)
                {
                    // Convert.ToUInt16 reads back the serial that PushCallback boxed as the timer
                    // state.
                    ushort serialnum = Convert.ToUInt16(obj);

                    Logger.Instance.Warn(ClassName, "OnSendMessageTimer", $"message {serialnum} Timeout");
                    if (_messageCbList.ContainsKey(serialnum))
                    {
                        MessageCallbackItem item = _messageCbList[serialnum];
                        item.OverTimer.Dispose();
                        _messageCbList.Remove(serialnum);
                        item.Callback?.Invoke(MsgFinishReason.Error, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OnSendMessageTimer", "Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Adds ctx under the list lock unless a listed context has the same Id, compared ignoring
        /// case. Returns false for a null list, a null ctx, a duplicate or an exception.
        /// </summary>
        private bool AddClientContext(ClientContext ctx)
        {
            if (_clientContexts == null)
            {
                return false;
            }

            lock (_clientContexts)
            {
                try
                {
                    if (ctx == null)
                    {
                        return false;
                    }

                    if (_clientContexts.FirstOrDefault((item) => item.Id.Equals(ctx.Id, StringComparison.OrdinalIgnoreCase)) == null)
                    {
                        _clientContexts.Add(ctx);
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "AddClientContext", "Exception : " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Closes the stream first, then removes the context from the list. Removing the last one
        /// wakes the accept loop. Setting Client to null makes ResponseMessage and
        /// NamedPipeReadCallback treat the context as gone. Presence is checked by Id but removal
        /// is by reference, and a second call for the same context returns false.
        /// </summary>
        private bool RemoveClientContext(ClientContext ctx)
        {
            if (_clientContexts == null)
            {
                return false;
            }

            lock (_clientContexts)
            {
                try
                {
                    if (ctx == null)
                    {
                        return false;
                    }

                    if (ctx.Client != null)
                    {
                        if (ctx.Client.IsConnected)
                        {
                            ctx.Client.Disconnect();
                        }
                        ctx.Client.Dispose();
                        ctx.Client = null;
                    }
                    
                    if (_clientContexts.FirstOrDefault((item) => item.Id.Equals(ctx.Id, StringComparison.OrdinalIgnoreCase)) != null)
                    {
                        _clientContexts.Remove(ctx);
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "RemoveClientContext", "Exception : " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Clear raises a change notification with the count at zero, which sets
        /// _namedPipeListenDone.
        /// </summary>
        private bool RemoveAllClientContext()
        {
            if (_clientContexts == null)
            {
                return false;
            }

            lock (_clientContexts)
            {
                try
                {
                    foreach (ClientContext item in _clientContexts)
                    {
                        if (item.Client != null)
                        {
                            if (item.Client.IsConnected)
                            {
                                item.Client.Disconnect();
                            }
                            item.Client.Dispose();
                            item.Client = null;
                        }
                    }

                    _clientContexts.Clear();
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "RemoveAllClientContext", "Exception : " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Disposes every recorded pipe instance and empties the list, returning false only for a
        /// null list or an exception.
        /// </summary>
        private bool ReleaseListenser()
        {
            if (_currentListener == null)
            {
                return false;
            }

            try
            {
                foreach (ServerListener item in _currentListener)
                {
                    if (item.Server != null)
                    {
                        if (item.Server.IsConnected)
                        {
                            item.Server.Disconnect();
                        }
                        item.Server.Dispose();
                        item.Server = null;
                    }
                }
                _currentListener.Clear();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ReleaseListenser", "Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Clearing drops the previous instance without disposing it. If a client connected on it,
        /// that stream is the client's ctx.Client, which RemoveClientContext disposes.
        /// </summary>
        private bool UpdateListener(ServerListener listener)
        {
            if (listener == null)
            {
                return false;
            }

            lock (_currentListener)
            {
                _currentListener.Clear();
                _currentListener.Add(listener);
                return true;
            }
        }

        private void RemoveAllEvent()
        {
            if (ChannelNotifyEvent != null)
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
