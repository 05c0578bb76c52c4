/*
 * Streams two audio channels to a speech service over a WebSocket and turns the service's replies
 * into VsiEvent notifications. StartTranscribe connects by fetching a URL, waiting for a "GRANTED"
 * reply and sending a start message, which also creates the dialog ID it returns. It then starts
 * native recording, whose callback fills two byte caches, and runs a receive task and a send task.
 * The send task cuts each cache into 3200-byte frames with a 4-byte header, while the receive task
 * parses each reply and then continues, stops or reconnects. Audio goes out only after the server
 * replies "ProcTranslDirectModeStarted", and ReleaseResource ends a session once, whichever of
 * StopTranscribe, the receive task or the audio callback calls it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Net.WebSockets;
using System.Threading;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceEngine
{
    class VsiClient
    {
        #region variable

        #region static variable
        static VsiClient _sInstance;

        /// <summary>
        /// singleton instance
        /// </summary>
        public static VsiClient Instance
        {
            // The lock is taken only while no instance exists, and the second null test inside it
            // keeps two racing threads from creating two clients.
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                            _sInstance = new VsiClient();
                    }
                }
                return _sInstance;
            }
        }

        private static readonly object _sLock = new object();
        #endregion

        private const string LogCategory = "VsiClient";

        /// <summary>
        /// client websocket
        /// </summary>
        private ClientWebSocket _webSocketClient;
        /// <summary>
        /// Holds audio from the callback's first buffer until the send task takes it in 3200-byte
        /// frames; it is capped at 64000 bytes.
        /// </summary>
        private List<byte> _audioCache = new List<byte>();
        /// <summary>
        /// Holds audio from the callback's second buffer, which the log text calls loopback; its
        /// frames carry 2 in the third header byte instead of 1.
        /// </summary>
        private List<byte> _audioCache2 = new List<byte>();
        /// <summary>
        /// Guards both caches, which the native audio callback and the send task share.
        /// </summary>
        private object _audioCacheLock = new object();

        /// <summary>
        /// In milliseconds: each connect, send and close waits at most 10 s for its task.
        /// </summary>
        private const int REUQEST_WAIT_TIMEOUT = 10000;
        /// <summary>
        /// Audio bytes per frame; with the 4-byte header, each frame is 3204 bytes.
        /// </summary>
        private const int REQUEST_DATA_SIZE = 3200;
        /// <summary>
        /// Upper bound for each cache. The send task takes at most 3200 bytes per cache every 50 ms
        /// pass, so it drains no more than 64000 bytes a second, and a full cache holds at least a
        /// second of backlog.
        /// </summary>
        private const int MAX_CACHE_SIZE = 64000;
        /// <summary>
        /// Used for both the URL lookup and the connection attempts in Connect.
        /// </summary>
        private const int RETRY_COUNT = 3;
        /// <summary>
        /// Comes from a new GUID in each start message, so it changes on every reconnect;
        /// StartTranscribe returns it and every result is stamped with it as "dialogid".
        /// </summary>
        private string _currentDialogId;
        /// <summary>
        /// Passed as the WebSocket subprotocol on every connection attempt.
        /// </summary>
        private string _activeToken;

        /// <summary>
        /// Zero-length binary frame that SendData(null) sends just before the socket is closed.
        /// </summary>
        private ArraySegment<byte> _endData = new ArraySegment<byte>(new byte[0]);
        /// <summary>
        /// Caller's value, passed back as the parameter of the data, alarm, error and stop events.
        /// </summary>
        private int _userParam;
        /// <summary>
        /// True from StartTranscribe until ReleaseResource; both task loops end when it turns
        /// false, and ReleaseResource acts only while it is true.
        /// </summary>
        private bool _isTranscribing;
        /// <summary>
        /// Each Connect clears it, and it is set only when the server replies
        /// "ProcTranslDirectModeStarted", so audio frames and the end frame are dropped until then.
        /// </summary>
        private bool _canSendData;
        private EngineType _engineType;
        private string _sourceLangugage;
        private string _targetLanguage;
        private CancellationTokenSource _cancellationTokenSource;
        private object _sendLock = new object();
        private object _releaseLock = new object();
        /// <summary>
        /// Last position the callback reported along with its audio; it is added to each result as
        /// "cur_offset".
        /// </summary>
        private UInt64 _audioFilePosition;
        /// <summary>
        /// Holds the delegate handed to native recording so it stays referenced for the whole
        /// session.
        /// </summary>
        private AudioCaptureCallback _captureCallback;
        /// <summary>
        /// Makes the low-balance alarm fire only once per session; StartTranscribe resets it.
        /// </summary>
        private bool _lowCallbacked = false;
        #endregion

        #region public interface
        public event VsiEventHandle VsiEvent;
        /// <summary>
        /// Returns the new dialog ID, or null when connecting or native initialization fails.
        /// </summary>
        public string StartTranscribe(string token, InputSourceType inputSource, string langSource, string langTarget, string savingPathname, int userParam, string inputDeviceId, string outputDeviceId, string engineId = "")
        {
            Logger.Instance.Info(LogCategory, "StartTranscribe", "Start");
            _sourceLangugage = langSource;
            _targetLanguage = langTarget;
            _activeToken = token;
            _engineType = EngineType.Translation;
            _lowCallbacked = false;

            // Connect reads the languages, token and engine type set above, so these must be
            // assigned first; on failure the half-built socket is disposed.
            if (!Connect())
            {
                Logger.Instance.Error(LogCategory, "StartTranscribe", "Connect failed");
                if(_webSocketClient != null)
                {
                    _webSocketClient.Dispose();
                    _webSocketClient = null;
                }
                return null;
            }
            Logger.Instance.Info(LogCategory, "StartTranscribe", "Connect success");

            _captureCallback = new AudioCaptureCallback(this.OnAudioDataEvent);
            NativeModelWrapper.Uninitial();
            if (!NativeModelWrapper.Initial(_captureCallback))
            {
                Logger.Instance.Error(LogCategory, "StartTranscribe", "Initial NativeWrapper failed");
                return null;
            }

            NativeModelWrapper.StartRecord((uint)inputSource, inputDeviceId, outputDeviceId, savingPathname);

            // _isTranscribing must be true before the tasks are created, or both loops would exit
            // on their first test.
            _audioFilePosition = 0;
            _userParam = userParam;
            _isTranscribing = true;
            //recv task
            new Task(() =>
            {
                Logger.Instance.Info(LogCategory, "recvTask", "Start Task");
                try
                {
                    VsiEvent?.Invoke(RecognizeEventType.transcribe_start, null, 1);
                    // Each pass blocks in RecvMessage until one whole reply arrives; an empty
                    // reply, or one that cannot be handled, counts as Reconnect.
                    while (_isTranscribing)
                    {
                        string msg = RecvMessage();
                        ReveMessageType type = HandleTranscibeMessage(msg);
                        if (type == ReveMessageType.Exit)
                        {
                            break;
                        }
                        else if (type == ReveMessageType.Reconnect)
                        {
                            // A stop that arrives during the wait skips the reconnect. A reconnect
                            // creates a new dialog ID through the start message and clears
                            // _canSendData until the server acknowledges again.
                            if (_isTranscribing)
                            {
                                CloseWS();
                                if (!Connect())
                                {
                                    Logger.Instance.Error(LogCategory, "recvTask", "Connect failed");
                                    VsiEvent.Invoke(RecognizeEventType.transcribe_error, "SERVER_EXCEPTION", _userParam);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Runs however the loop ended, including after a swallowed exception; a later call
                // from elsewhere does nothing because the session is already released.
                ReleaseResource(" by recvTask");
                Logger.Instance.Info(LogCategory, "recvTask", "Quit Task");

            }).Start();


            //send task
            new Task(() =>
            {
                Logger.Instance.Info(LogCategory, "sendTask", "Start Task");
                try
                {
                    // Each frame is a 4-byte header followed by 3200 audio bytes; the two headers
                    // differ only in the third byte, 1 for the first cache and 2 for the second.
                    byte[] bulk = new byte[3204];
                    byte[] bulk2 = new byte[3204];
                    bulk[0] = 0;
                    bulk[1] = 4;
                    bulk[2] = 1;
                    bulk2[0] = 0;
                    bulk2[1] = 4;
                    bulk2[2] = 2;
                    bulk[3] = 0;
                    bulk2[3] = 0;

                    // Each pass sends at most one frame per cache and then sleeps 50 ms. The cache
                    // lock stays held during SendData, so the audio callback waits while a frame
                    // is being sent.
                    while (_isTranscribing)
                    {
                        lock (_audioCacheLock)
                        {
                            if (_audioCache.Count >= REQUEST_DATA_SIZE)
                            {
                                // Copies the oldest 3200 bytes into bytes 4 to 3203 and removes
                                // them, so the header stays intact; with 5000 bytes queued, 3200
                                // go now and 1800 wait for a later pass.
                                _audioCache.CopyTo(0, bulk, 4, REQUEST_DATA_SIZE);
                                _audioCache.RemoveRange(0, REQUEST_DATA_SIZE);

                                SendData(bulk);
                            }
                            if (_audioCache2.Count >= REQUEST_DATA_SIZE)
                            {
                                _audioCache2.CopyTo(0, bulk2, 4, REQUEST_DATA_SIZE);
                                _audioCache2.RemoveRange(0, REQUEST_DATA_SIZE);

                                SendData(bulk2);
                            }
                        }
                        Thread.Sleep(50);
                    }
                }
                catch (Exception)
                {
                }
                Logger.Instance.Info(LogCategory, "sendTask", "Quit Task");
            }).Start();

            Logger.Instance.Info(LogCategory, "StartTranscribe", "dialodid: "+_currentDialogId);
            // Set by SendStartMessagePrivate during Connect above.
            return _currentDialogId;
        }

        /// <summary>
        /// Ends the session through the same once-only release that the tasks use; while no session
        /// is running it only logs.
        /// </summary>
        public void StopTranscribe()
        {
            Logger.Instance.Info(LogCategory, "StopTranscribe");
            ReleaseResource(" by StopTranscribe");
        }
        #endregion

        #region private method


        #region Websocket operation

        /// <summary>
        /// Clears _canSendData, asks for the URL up to three times, and then makes up to three
        /// connection attempts, each with a fresh socket. An attempt succeeds only when the first
        /// reply has directive.payload.content.result equal to "GRANTED" in any letter case and the
        /// start message is sent. Returns false on an empty URL or after three failed attempts, and
        /// returns false at once if the start message cannot be sent.
        /// </summary>
        private bool Connect()
        {
            string wsUrl = null;
            _canSendData = false;
            // The engine type decides which URL is requested.
            bool translate = (_engineType == EngineType.Translation);

            for (int i = 0; i < RETRY_COUNT; i++)
            {
                wsUrl = HttpRequestAgent.GetWSUrl(translate);
                if (!string.IsNullOrEmpty(wsUrl))
                {
                    break;
                }
            }
            // in case invalid url
            if (string.IsNullOrEmpty(wsUrl))
            {
                return false;
            }

            // Replaced on each Connect; SendData, CloseWS and RecvMessage all use the current one.
            _cancellationTokenSource = new CancellationTokenSource();

            // if failed,retry 3 times;
            for (int i = 0; i < RETRY_COUNT; i++)
            {
                try
                {
                    // A ClientWebSocket connects only once, so each attempt takes a new one.
                    _webSocketClient?.Dispose();
                    _webSocketClient = new ClientWebSocket();
                    _webSocketClient.Options.AddSubProtocol(_activeToken);
                    Uri uri = new Uri(wsUrl);
                    Logger.Instance.Info(LogCategory, "Connect", string.Format("the  {0} time", i));
                    // Waits at most 10 s per attempt.
                    if (_webSocketClient.ConnectAsync(uri, _cancellationTokenSource.Token).Wait(REUQEST_WAIT_TIMEOUT))
                    {
                        // The first reply is read here on the caller's thread: at start the
                        // receive task does not exist yet, and on a reconnect the receive task is
                        // itself the caller.
                        string msg = RecvMessage();
                        if (!string.IsNullOrEmpty(msg))
                        {
                            JObject root = JObject.Parse(msg);
                            if (root != null && root["directive"] != null)
                            {
                                string value = root["directive"]?["payload"]?["content"]?["result"]?.ToString();
                                // Any other result, a missing field or a reply that is not JSON
                                // (the parse error is caught below) moves on to the next attempt.
                                if (!string.IsNullOrEmpty(value) && value.Equals("GRANTED", StringComparison.OrdinalIgnoreCase))
                                {
                                    Logger.Instance.Info(LogCategory, "Connect", "Success");
                                    if (!SendStartMessagePrivate(_sourceLangugage, _targetLanguage))
                                    {
                                        Logger.Instance.Error(LogCategory, "StartTranscribe", "SendStartMessagePrivate failed");
                                        return false;
                                    }
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(LogCategory, "Connect", e.Message);
                }
            }
            Logger.Instance.Error(LogCategory, "Connect", "Conncet VSI failed");
            return false;
        }

        /// <summary>
        /// close websocket
        /// </summary>
        private void CloseWS(string errorMsg = "")
        {
            // Only a Connecting or Open socket is closed. It first gets the empty end frame, which
            // is dropped while _canSendData is false, then a normal close handshake that waits at
            // most 10 s, then Abort and Dispose, and the field is cleared. In any other state the
            // socket stays in the field, and errors are logged rather than thrown.
            try
            {
                Logger.Instance.Info(LogCategory, "CloseWS", errorMsg);
                if (_webSocketClient == null)
                {
                    Logger.Instance.Warn(LogCategory, "CloseWS", "_webSocketClient is null");
                    return;
                }
                Logger.Instance.Info(LogCategory, "CloseWS", string.Format("WS State={0}", _webSocketClient.State.ToString()));

                if (_webSocketClient.State == WebSocketState.Connecting|| _webSocketClient.State == WebSocketState.Open)
                {
                    SendData(null);
                    _webSocketClient.CloseAsync(WebSocketCloseStatus.NormalClosure, "Close", _cancellationTokenSource.Token).Wait(REUQEST_WAIT_TIMEOUT);
                    _webSocketClient.Abort();
                    _webSocketClient.Dispose();
                    _webSocketClient = null;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(LogCategory, "CloseWS", e.Message);
            }
        }

        
        /// <summary>
        /// The lock and the _isTranscribing test together make the teardown run once per session,
        /// even when StopTranscribe, the receive task and the audio callback race. The flag is
        /// cleared first so both loops stop; then the socket is closed, native recording is stopped
        /// and uninitialized, and transcribe_stop is raised.
        /// </summary>
        private void ReleaseResource(string errorMsg="")
        {
            Logger.Instance.Info(LogCategory, "ReleaseResource", "start :" + errorMsg);
            lock (_releaseLock)
            {
                if (_isTranscribing)
                {
                    _isTranscribing = false;
                    CloseWS(errorMsg);

                    NativeModelWrapper.StopRecord();
                    NativeModelWrapper.Uninitial();
                    VsiEvent?.Invoke(RecognizeEventType.transcribe_stop, null, _userParam);
                }
            }
            Logger.Instance.Info(LogCategory, "ReleaseResource", "end :" + errorMsg);
        }
        
        /// <summary>
        /// Callback from native recording, dispatched by event code. Code 2 appends both buffers to
        /// the caches and records param as the audio position; code 4 forwards param as a
        /// sound_intensity event; code 10 raises device_unavailable and releases the session. Other
        /// codes are ignored, and exceptions are swallowed here.
        /// </summary>
        private void OnAudioDataEvent(UInt32 evt, UInt32 param, IntPtr pbuf, int len, IntPtr pbuf2, int len2)
        {

            try
            {
                if (evt == 2)
                {
                    _audioFilePosition = param;
                    lock (_audioCacheLock)
                    {
                        // A cache takes only what fits under 64000 bytes: with 62000 queued and
                        // 4000 arriving, 2000 are kept and the rest are dropped, and a full cache
                        // drops the whole block and logs it.
                        int nCopyLen = MAX_CACHE_SIZE - _audioCache.Count;
                        if (nCopyLen <= 0)
                        {
                            Logger.Instance.Info(LogCategory, "OnAudioDataEvent", string.Format("_audioCache overflow, inbuffer length {0}", len));
                        }
                        else
                        {
                            byte[] buffer = new byte[len];
                            System.Runtime.InteropServices.Marshal.Copy(pbuf, buffer, 0, len);
                            _audioCache.AddRange(buffer.Take((len < nCopyLen) ? len : nCopyLen));
                        }

                        nCopyLen = MAX_CACHE_SIZE - _audioCache2.Count;
                        if (nCopyLen <= 0)
                        {
                            Logger.Instance.Info(LogCategory, "OnAudioDataEvent", string.Format("_audioCacheLoopback overflow, inbuffer length {0}", len2));
                        }
                        else
                        {
                            // The second channel follows the same rule, using its own cache and
                            // length.
                            byte[] buffer = new byte[len2];
                            System.Runtime.InteropServices.Marshal.Copy(pbuf2, buffer, 0, len2);
                            _audioCache2.AddRange(buffer.Take((len2 < nCopyLen) ? len2 : nCopyLen));
                        }
                    }
                }
                else if (evt == 4)
                {
                    VsiEvent?.Invoke(RecognizeEventType.sound_intensity, null, (int)param);
                }
                else if (evt == 10)
                {
                    Logger.Instance.Info(LogCategory, "OnAudioDataEvent", string.Format("recv evt {0}", evt));
                    VsiEvent?.Invoke(RecognizeEventType.device_unavailable, null, (int)param);
                    ReleaseResource("by OnAudioDataEvent");
                }
            }
            catch (Exception)
            {
            }

        }


        #endregion

        #region transcribe message protocol
        
        /// <summary>
        /// Creates a new dialog ID and a message ID made of that ID, an underscore and the current
        /// tick count, then sends the start event as text. Translation mode asks for a
        /// TranslateVoice session with a source and target per channel; otherwise a Transcribe
        /// session uses the source language as its target. Both versions define channel 1 "local"
        /// and channel 2 "remote", and the language strings are inserted verbatim between quotes.
        /// </summary>
        private bool SendStartMessagePrivate(string langSource, string langTarget)
        {
            _currentDialogId = Guid.NewGuid().ToString();
            string messageid = _currentDialogId + "_" + DateTime.Now.Ticks;
            string message;
            if (_engineType== EngineType.Translation)
            {
                message = "{\r\n" +
                                "                                \"event\":\r\n" +
                                "                                {\r\n" +
                                "                                    \"header\":\r\n" +
                                "                                    {\r\n" +
                                "                                        \"namespace\": \"SpeechRecognizer\",\r\n" +
                                "                                        \"name\": \"TranslateVoice\",\r\n" +
                                "                                        \"messageId\": \""+messageid+ "\",\r\n" +
                                "                                        \"dialogRequestId\": \"" + _currentDialogId + "\"\r\n" +
                                "                                    },\r\n" +
                                "                                    \"payload\":\r\n" +
                                "                                    {\r\n" +
                                "                                        \"multiChannel\": true,\r\n" +
                                "                                        \"channels\":\r\n" +
                                "                                        [\r\n" +
                                "                                            {\r\n" +
                                "                                                \"channelId\": 1,\r\n" +
                                "                                                \"channelName\": \"local\",\r\n" +
                                "                                                \"profile\": \"\",\r\n" +
                                "                                                \"format\": \"\",\r\n" +
                                "                                                \"mode\": \"continuous\",\r\n" +
                                "                                                \"language\":\r\n" +
                                "                                                {\r\n" +
                                "                                                    \"source\": \""+ langSource + "\",\r\n" +
                                "                                                    \"target\": \"" + langTarget + "\"\r\n" +
                                "                                                },\r\n" +
                                "                                                \"resultConfig\":\r\n" +
                                "                                                {\r\n" +
                                "                                                    \"needRTASRResult\": \"true\",\r\n" +
                                "                                                    \"needRTTransResult\": \"true\",\r\n" +
                                "                                                    \"needRTTransAudio\": \"false\",\r\n" +
                                "                                                    \"needFinalResultAudio\": \"false\"\r\n" +
                                "                                                },\r\n" +
                                "                                                \"engineConfig\":\r\n" +
                                "                                                {\r\n" +
                                "                                                    \"engineId\": \"\"\r\n" +
                                "                                                }\r\n" +
                                "                                            },\r\n" +
                                "                                            {\r\n" +
                                "                                                \"channelId\": 2,\r\n" +
                                "                                                \"channelName\": \"remote\",\r\n" +
                                "                                                \"profile\": \"\",\r\n" +
                                "                                                \"format\": \"\",\r\n" +
                                "                                                \"mode\": \"continuous\",\r\n" +
                                "                                                \"language\":\r\n" +
                                "                                                {\r\n" +
                                "                                                    \"source\": \"" + langSource + "\",\r\n" +
                                "                                                    \"target\": \"" + langTarget + "\"\r\n" +
                                "                                                },\r\n" +
                                "                                                \"resultConfig\":\r\n" +
                                "                                                {\r\n" +
                                "                                                    \"needRTASRResult\": \"true\",\r\n" +
                                "                                                    \"needRTTransResult\": \"true\",\r\n" +
                                "                                                    \"needRTTransAudio\": \"false\",\r\n" +
                                "                                                    \"needFinalResultAudio\": \"false\"\r\n" +
                                "                                                },\r\n" +
                                "                                                \"engineConfig\":\r\n" +
                                "                                                {\r\n" +
                                "                                                    \"engineId\": \"\"\r\n" +
                                "                                                }\r\n" +
                                "                                            }\r\n" +
                                "                                        ]\r\n" +
                                "                                    }\r\n" +
                                "                                }\r\n" +
                                "                            }";
            }
            else
            {
                message = "{\r\n" +
                                "                                \"event\":\r\n" +
                                "                                {\r\n" +
                                "                                    \"header\":\r\n" +
                                "                                    {\r\n" +
                                "                                        \"namespace\": \"SpeechRecognizer\",\r\n" +
                                "                                        \"name\": \"Transcribe\",\r\n" +
                                "                                        \"messageId\": \"" + messageid + "\",\r\n" +
                                "                                        \"dialogRequestId\": \"" + _currentDialogId + "\"\r\n" +
                                "                                    },\r\n" +
                                "                                    \"payload\":\r\n" +
                                "                                    {\r\n" +
                                "                                        \"multiChannel\": true,\r\n" +
                                "                                        \"channels\":\r\n" +
                                "                                        [\r\n" +
                                "                                            {\r\n" +
                                "                                                \"channelId\": 1,\r\n" +
                                "                                                \"channelName\": \"local\",\r\n" +
                                "                                                \"profile\": \"\",\r\n" +
                                "                                                \"format\": \"\",\r\n" +
                                "                                                \"mode\": \"continuous\",\r\n" +
                                "                                                \"language\":\r\n" +
                                "                                                {\r\n" +
                                "                                                    \"source\": \"" + langSource + "\",\r\n" +
                                "                                                    \"target\": \"" + langSource + "\"\r\n" +
                                "                                                },\r\n" +
                                "                                                \"resultConfig\":\r\n" +
                                "                                                {\r\n" +
                                "                                                    \"needAudioRecord\": \"false\",\r\n" +
                                "                                                    \"needWordSegment\": \"false\"\r\n" +
                                "                                                }\r\n" +
                                "                                            },\r\n" +
                                "                                            {\r\n" +
                                "                                                \"channelId\": 2,\r\n" +
                                "                                                \"channelName\": \"remote\",\r\n" +
                                "                                                \"profile\": \"\",\r\n" +
                                "                                                \"format\": \"\",\r\n" +
                                "                                                \"language\":\r\n" +
                                "                                                {\r\n" +
                                "                                                    \"source\": \"" + langSource + "\",\r\n" +
                                "                                                    \"target\": \"" + langSource + "\"\r\n" +
                                "                                                },\r\n" +
                                "                                                \"resultConfig\":\r\n" +
                                "                                                {\r\n" +
                                "                                                    \"needAudioRecord\": \"false\",\r\n" +
                                "                                                    \"needWordSegment\": \"false\"\r\n" +
                                "                                                }\r\n" +
                                "                                            }\r\n" +
                                "                                        ]\r\n" +
                                "                                    }\r\n" +
                                "                                }\r\n" +
                                "                            }";
            }
            // SendMessagePrivate strips the template's line breaks and indentation before sending.
            return SendMessagePrivate(message);
        }
    
        /// <summary>
        /// Sends one binary frame only when the socket exists, is Open and _canSendData is set;
        /// null sends the empty end frame. A send that was started returns early whether or not its
        /// 10 s wait finished, and a skipped or failed send ends with a "Not send" log. Exceptions
        /// are logged, never thrown.
        /// </summary>
        private void SendData(byte[] data)
        {
            try
            {
                // The send lock keeps audio frames, the end frame and text messages from
                // overlapping, since a ClientWebSocket allows only one send at a time.
                lock (_sendLock)
                {
                    if ((_webSocketClient != null) && _webSocketClient.State == WebSocketState.Open && _canSendData)
                    {
                        ArraySegment<byte> byteData;
                        if (data == null)
                        {
                            byteData = _endData;
                        }
                        else
                        {
                            byteData = new ArraySegment<byte>(data);
                        }

                        Logger.Instance.Debug(LogCategory, "SendData", string.Format("lenght = {0}", byteData.Count));
                        _webSocketClient.SendAsync(byteData, WebSocketMessageType.Binary, true, _cancellationTokenSource.Token).Wait(REUQEST_WAIT_TIMEOUT);
                        return;
                    }
                }
            }
            catch (AggregateException ae)
            {
                foreach (var e in ae.InnerExceptions)
                {
                    if (e is TaskCanceledException)
                    {
                        Logger.Instance.Info(LogCategory, "SendData", "canceled");
                    }
                    else
                    {
                        Logger.Instance.Error(LogCategory, "SendData", e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Warn(LogCategory, "SendData", e.Message);
            }
            Logger.Instance.Info(LogCategory, "SendData", "Not send");
        }

        /// <summary>
        /// Sends text on any Open socket regardless of _canSendData, which lets the start message
        /// go out before the server's go-ahead. Returns true after the send has been waited on for
        /// up to 10 s, and false when the socket is not Open or an exception occurs.
        /// </summary>
        private bool SendMessagePrivate(string msg)
        {
            try
            {
                lock (_sendLock)
                {
                    if (_webSocketClient != null && _webSocketClient.State == WebSocketState.Open)
                    {
                        // Removes every carriage return, line feed and space, so the indented
                        // template goes out compact; spaces inside inserted values are removed
                        // too.
                        msg = msg.Replace("\r", "").Replace("\n", "").Replace(" ", "");
                        ArraySegment<byte> byteData = new ArraySegment<byte>(Encoding.UTF8.GetBytes(msg));
                        _webSocketClient.SendAsync(byteData, WebSocketMessageType.Text, true, _cancellationTokenSource.Token).Wait(REUQEST_WAIT_TIMEOUT);
                        Logger.Instance.Debug(LogCategory, "SendMessagePrivate", msg);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(LogCategory, "SendMessagePrivate", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Builds one text message from 1024-byte reads until EndOfMessage and decodes it as UTF-8.
        /// Returns null when there is no socket or it is not Open, on a close frame or any non-text
        /// frame, and on errors; the caller treats null as a reconnect. The read has no timeout of
        /// its own and uses the current cancellation source.
        /// </summary>
        private string RecvMessage()
        {
            if (_webSocketClient != null && _webSocketClient.State != WebSocketState.Open)
            {
                Logger.Instance.Error(LogCategory, "RecvMessageprivate", "Connection is not ready");
                return null;
            }

            try
            {
                List<byte> w_list = new List<byte>();
                int nCountAll = 0;
                ArraySegment<byte> w_recBuffer = new ArraySegment<byte>(new byte[1024]);
                WebSocketReceiveResult rel;

                do
                {
                    rel = _webSocketClient.ReceiveAsync(w_recBuffer, _cancellationTokenSource.Token).Result;
                    if (rel.MessageType == WebSocketMessageType.Close)
                    {
                        Logger.Instance.Error(LogCategory, "recvTask", "disconnect");
                        return null;
                    }
                    else if (rel.MessageType == WebSocketMessageType.Text)
                    {
                        nCountAll += rel.Count;
                        // Only the rel.Count bytes just received are appended; for example, a
                        // 2500-byte message arrives as reads of 1024, 1024 and 452.
                        w_list.AddRange(w_recBuffer.Take(rel.Count));
                    }
                    else
                    {
                        Logger.Instance.Warn(LogCategory, "RecvMessagePrivate", string.Format("unknow MeesageType: {0}", rel.MessageType));
                        return null;
                    }
                 }while(!rel.EndOfMessage);

                byte[] w_allbuffer = w_list.ToArray();
                string message = Encoding.UTF8.GetString(w_allbuffer, 0, nCountAll);
                Logger.Instance.Debug(LogCategory, "RecvMessageprivate", message);
                return message;
            }
            catch (AggregateException ae)
            {
                foreach (var e in ae.InnerExceptions)
                {
                    if (e is TaskCanceledException)
                    {
                        Logger.Instance.Info(LogCategory, "RecvMessagePrivate", "canceled");
                    }
                    else
                    {
                        Logger.Instance.Error(LogCategory, "RecvMessagePrivate", e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(LogCategory, "RecvMessagePrivate", e.Message);
            }

            return null;
        }
        

        /// <summary>
        /// Maps one reply to Continue, Exit or Reconnect. Empty input, invalid JSON, a missing
        /// directive, header, payload or name, and any other exception all give Reconnect.
        /// </summary>
        private ReveMessageType HandleTranscibeMessage(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                Logger.Instance.Warn(LogCategory, "HandleTranscibeMessage", "msg null need reconnect");
                return ReveMessageType.Reconnect;
            }
            
            try
            {
                JObject root = JObject.Parse(msg);
                if (root == null)
                {
                    Logger.Instance.Warn(LogCategory, "ParseTranscibeMessage", "Invalid message - "+msg);
                    return ReveMessageType.Reconnect; 
                }
                JToken directiveJarray = root["directive"];
                if(directiveJarray == null)
                    return ReveMessageType.Reconnect;

                JToken headerToken = directiveJarray["header"];
                JToken payloadToken = directiveJarray["payload"];
                if(headerToken == null || payloadToken == null)
                    return ReveMessageType.Reconnect;
                
                // Result replies get the audio position, the local tick count and the dialog ID
                // added to their payload, and the payload is then raised as transcribe_data text.
                string value = headerToken["name"].ToString();
                // server responsed message
                if (string.Equals(value, "ProcTransResult", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(value, "ProcTranscript", StringComparison.OrdinalIgnoreCase) )
                {
                    payloadToken["cur_offset"] = _audioFilePosition;
                    payloadToken["cur_time"] = DateTime.Now.Ticks;
                    payloadToken["dialogid"] = _currentDialogId;
                    string result = payloadToken.ToString();
                    VsiEvent.Invoke(RecognizeEventType.transcribe_data, result, _userParam);
                    return ReveMessageType.Continue;
                }
                else if (string.Equals(value, "ProcTranslStopped", StringComparison.OrdinalIgnoreCase))
                {
                    // Three causes end the session with a transcribe_error carrying the cause; any
                    // other stop cause is logged and leads to a reconnect.
                    string cause = payloadToken["cause"].ToString();
                    if (string.Equals(cause, "NO_BALANCE") ||
                        string.Equals(cause, "ACCOUNT_OCCUPIED") ||
                        string.Equals(cause, "UNSUPPORTED_LANGUAGE")
                        )
                    {
                        VsiEvent.Invoke(RecognizeEventType.transcribe_error, cause, _userParam);
                        return ReveMessageType.Exit;
                    }
                    else
                    {
                        Logger.Instance.Warn(LogCategory, "HandleTranscibeMessage", cause );
                        return ReveMessageType.Reconnect;
                    }
                }
                else if (string.Equals(value, "ProcTranslAlarm", StringComparison.OrdinalIgnoreCase))
                {
                    // The low-balance alarm is raised once per session and processing continues;
                    // an alarm with any other cause, or one missing its cause or channelId, ends
                    // in Reconnect.
                    string cause = payloadToken["cause"].ToString();
                    string channelId = payloadToken["channelId"].ToString();
                    
                    if (string.Equals(cause, "LOW_WATER_BALANCE"))
                    {
                        if (!_lowCallbacked)
                        {
                            VsiEvent.Invoke(RecognizeEventType.transcribe_alarm, cause, _userParam);
                            _lowCallbacked = true;
                        }
                        return ReveMessageType.Continue;
                    }
                }
                // server responsed message
                else if (string.Equals(value, "ProcTranslDirectModeStarted", StringComparison.OrdinalIgnoreCase))
                {
                    // Lets SendData start sending audio; it is set again after each reconnect's
                    // acknowledgement.
                    _canSendData = true;
                    return ReveMessageType.Continue;
                }
                else
                {
                    // Unknown reply names are logged, and processing continues.
                    Logger.Instance.Warn(LogCategory, "ParseTranscibeMessage", value);
                    return ReveMessageType.Continue;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Warn(LogCategory, "ParseTranscibeMessage", e.Message);
            }
            return ReveMessageType.Reconnect;
        }
        #endregion

        #endregion
    }
}
