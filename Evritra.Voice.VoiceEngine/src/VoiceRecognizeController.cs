/*
 * Holds the single voice-recognition controller, which owns the service sign-in state and drives
 * transcription through VsiClient. Initial subscribes to VsiClient events and network changes,
 * then starts a background loop that fetches an access token. The token is anonymous when the
 * stored account data has no ID, and signed-in when the data has both an ID and a token; after a
 * fetch the loop sleeps until a refresh is due or it is signalled. TranscribeStart hands the
 * current token to VsiClient, and recognition events come back through OnVsiEvent to
 * VoiceTranslationStatusManager. The loop and its callers share _logonState, _activeToken and two
 * wait handles.
 */
using Evritra.Voice.Common;
using Evritra.Voice.VoiceEngine.Setting;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using VsiClient = Evritra.Voice.VoiceEngine.VsiClient;

namespace Evritra.Voice.VoiceEngine
{
    public class VoiceRecognizeController
    {
        private static string ClassName = typeof(VoiceRecognizeController).Name;

        public delegate void CUITokenChanged(bool isAnonymous, string cuiToken);

        /// <summary>
        /// Raised on a thread-pool task after each token fetch that the loop treats as successful.
        /// isAnonymous is true for the anonymous token and false for the signed-in token.
        /// </summary>
        public event CUITokenChanged ECUITokenChanged;

        private static object _sLock = new object();
        private static VoiceRecognizeController _sInstance = null;
        /// <summary>
        /// Set by Initial before the auth loop starts and cleared by Unintial. While it is false,
        /// TranscribeStart, TranscribeStop, IsVsiAvailable and AuthAndConnectCui all return false.
        /// </summary>
        private bool _isInited = false;

        private string _EvritraUserId;
        /// <summary>
        /// Stays Unknow until an auth pass finds a network connection. After that it is Logging
        /// during a fetch, Logon after a signed-in token, and Logout after an anonymous token or
        /// any failure, so an anonymous session never counts as Logon.
        /// </summary>
        private LogonState _logonState;
        /// <summary>
        /// The token passed to StartTranscribe. The auth loop writes either the anonymous or the
        /// signed-in token here.
        /// </summary>
        private string _activeToken;
        private int _transcribeRetryCount;

        private static Dictionary<string, TranscribeTextHandle> _transcribeTextHandleMap = new Dictionary<string, TranscribeTextHandle>();
        private static object _transcribeTextHandleMapLock = new object();

        public bool IsInited
        {
            get
            {
                return _isInited;
            }
        }

        // Evritra ID 用户登录状态
        public bool IsEvritraIdLogin
        {
            get { return !string.IsNullOrEmpty(_EvritraUserId); }
        }


        /// <summary>
        /// 开始连接云端服务认证并连接
        /// </summary>
        private AutoResetEvent[] _authEventHandles = { new AutoResetEvent(false), new AutoResetEvent(false) };
        /// <summary>
        /// Set by the auth loop at the top of every pass. IsVsiAvailable and AuthAndConnectCui
        /// reset it and then wait up to 10 s for the next Set to learn how the current pass ended.
        /// Because it is a manual-reset event, one Set wakes every waiting caller at once.
        /// </summary>
        private ManualResetEvent _connectEventHandle = new ManualResetEvent(false);

        /// <summary>
        /// 语音数据的缓存区；
        /// </summary>
        private List<byte> _audioRecordCache = new List<byte>();

        private Evritra.Voice.Common.InputSourceType _inputSource;
        private string _srcLanguage;
        private string _dstLanguage;
        private string _savingPathname;
        private int _userParam;
        private string _inputDeviceId;
        private string _outputDeviceId;
        /// <summary>
        /// Local time of the latest TranscribeStart call; it holds DateTime.MinValue until the
        /// first call.
        /// </summary>
        private DateTime _transcribeStartTime = DateTime.MinValue;

        /// <summary>
        /// The running auth loop, or null when no loop is running. The loop clears this field on
        /// exit, so the next AuthAndConnectCui call starts a fresh loop.
        /// </summary>
        private Task _authTask = null;

        public static VoiceRecognizeController Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new VoiceRecognizeController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        public bool Initial(bool enable = true)
        {
            Evritra.Voice.Common.Logger.Instance.Info(ClassName, "Initial", $"Begin. enable={enable}.");

            // A repeated call returns true without subscribing again or starting another pass.
            if (_isInited == true)
            {
                Evritra.Voice.Common.Logger.Instance.Info(ClassName, "Initial", "End, has been successfully initialized.");
                return true;
            }

            // The account data is fetched here but the result is not kept; the auth loop fetches
            // it again on every pass.
            EvritraIDManager.Instance.GetEvritraIDData();

            // The flag must be true before AuthAndConnectCui is called, because that method
            // returns false without starting the loop while it is unset.
            _isInited = true;


            // Removing the handler before adding it keeps exactly one OnVsiEvent subscription when
            // Initial runs again after Unintial, which leaves this handler attached.
            VsiClient.Instance.VsiEvent -= this.OnVsiEvent;
            VsiClient.Instance.VsiEvent += this.OnVsiEvent;

            // Starts the loop, or signals an existing one, without waiting for the result, so
            // Initial returns before any token exists.
            AuthAndConnectCui(false);

            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;

            Evritra.Voice.Common.Logger.Instance.Info(ClassName, "Initial", $"End, isInited={_isInited}.");
            return true;
        }

        public void Unintial()
        {
            // Only the network-change handler and the flag are undone; the auth loop and the
            // VsiClient subscription keep running.
            if (_isInited)
            {
                NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
                _isInited = false;
            }
        }

        /// <summary>
        /// 处理开启Cui录音事件
        /// </summary>
        public bool TranscribeStart(
            Evritra.Voice.Common.InputSourceType inputSource,
            string srcLanguage,
            string dstLanguage,
            string savingPathname,
            int userParam,
            string inputDeviceId,
            string outputDeviceId)
        {
            if (_isInited == false)
            {
                return false;
            }

            //保存开始参数；
            _inputSource = inputSource;
            // The stored parameters are overwritten before the start attempt, so they hold the
            // latest values even when the start fails.
            _srcLanguage = srcLanguage;
            _dstLanguage = dstLanguage;
            _savingPathname = savingPathname;
            _userParam = userParam;
            _inputDeviceId = inputDeviceId;
            _outputDeviceId = outputDeviceId;
            _transcribeRetryCount = 0;

            _transcribeStartTime = DateTime.Now;

            // StartTranscribe receives whatever _activeToken holds at this moment, which may be
            // null before the first pass or may be an anonymous token. A null or empty return
            // counts as failure.
            if (string.IsNullOrEmpty(VsiClient.Instance.StartTranscribe(_activeToken, inputSource, srcLanguage, dstLanguage, savingPathname, userParam, inputDeviceId, outputDeviceId, "")))
            {
                Logger.Instance.Warn(ClassName, "TranscribeStart", "fail to start transcribe");
                return false;
            }
            return true;


        }

        public bool TranscribeStop()
        {
            if (_isInited == false)
            {
                return false;
            }

            // Stops without checking whether an earlier start succeeded, and returns true whenever
            // the controller is initialized.
            VsiClient.Instance.StopTranscribe();

            return true;
        }

        public void UpdateEvritraIdStatus()
        {
            // Signals the auth loop to fetch a token again right away, without waiting for the
            // result.
            AuthAndConnectCui(false);
        }



        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Logger.Instance.Info(ClassName, "OnNetworkAvailabilityChanged", $"IsAvailable={e.IsAvailable}");
            if (e.IsAvailable == true)
            {
                // Makes up to 8 checks, 500 ms apart (about 4 s in all), so the connection has
                // time to come up after the adapter reports availability. The first successful
                // check triggers IsVsiAvailable; if no check succeeds, nothing else happens.
                for (int i = 0; i < 8; i++)
                {
                    Logger.Instance.Info(ClassName, "OnNetworkAvailabilityChanged", $"check connection No.{i}");
                    if (WindowHelper.IsInternetConnected() == true)
                    {
                        // The returned task is not awaited. AuthAndConnectCui has no await at its
                        // own level, so this call runs on the event thread and can block it for up
                        // to 10 s while waiting for an auth pass.
                        this.IsVsiAvailable();
                        break;
                    }
                    Thread.Sleep(500);
                }
            }
        }

        public async Task<bool> IsVsiAvailable(bool tryConnect = true)
        {
            // Unknow means no pass has found a connection yet, so false is returned without
            // triggering a pass, even when tryConnect is true.
            if (IsInited == false || _logonState == LogonState.Unknow)
            {
                return false;
            }
            if (_logonState == LogonState.Logon)
            {
                return true;
            }
            else
            {
                if (tryConnect) //如果需要立即检测，则请求重新连接
                {
                    // In the Logout state a fresh pass is requested and awaited. In the Logging
                    // state the call waits up to 10 s for the pass in progress to finish, and a
                    // timeout returns false.
                    if (_logonState == LogonState.Logout)
                    {
                        return await this.AuthAndConnectCui(tryConnect);
                    }
                    else if (_logonState == LogonState.Logging)
                    {
                        // Resetting first makes the wait ignore any earlier Set, so it ends only
                        // when the loop returns to the top after the current pass.
                        _connectEventHandle.Reset();
                        if (_connectEventHandle.WaitOne(10000))
                        {
                            return _logonState == LogonState.Logon;
                        }
                    }
                }
                else
                {
                    return _logonState == LogonState.Logon;
                }
            }
            return false;
        }

        /// <summary>
        /// 退出登录后更新状态，替换token为匿名行
        /// </summary>
        public async Task<bool> AuthAndConnectCui(bool isWait = false)
        {
            if (_isInited == false)
            {
                return false;
            }
            // A loop is started only when none is running; otherwise only the signal below reaches
            // the existing loop.
            if (_authTask == null)
            {
                //开启任务 异步认证
                _authTask = Task.Run(async () =>
                {
                    try
                    {
                        // Milliseconds to wait between passes; -1 means wait with no timeout until
                        // signalled.
                        int waitTime = 20000;
                        int isConnect = 0;
                        string hexToken = "";
                        int expireTime = 0;
                        int errCode = 0;
                        while (true)
                        {
                            _connectEventHandle.Set();
                            // Index 0 of _authEventHandles ends the loop and index 1 requests a
                            // pass now. A timeout also runs a pass, which is how token refresh and
                            // retries happen.
                            var singleIndex = WaitHandle.WaitAny(_authEventHandles, waitTime);
                            if (singleIndex == 0)
                            {
                                Logger.Instance.Info(ClassName, "AuthTask", "recv signal0, quit auth loop");
                                break;
                            }
                            else if (singleIndex == 1)
                            {
                                Logger.Instance.Info(ClassName, "AuthTask", "recv signal1, start auth");
                                // After a requested pass, the failure backoff below starts from
                                // this value and doubles it to 20000 ms.
                                waitTime = 10000;
                            }
                            else if (singleIndex == WaitHandle.WaitTimeout)
                            {
                                Logger.Instance.Info(ClassName, "AuthTask", "wait timeout");
                            }

                            // This is cleared at the start of every pass, so IsEvritraIdLogin
                            // reads false until a signed-in token is obtained again.
                            _EvritraUserId = null;
                            errCode = -1;
                            // Without a connection, the pass skips both token requests and goes
                            // straight to the backoff with state Logout.
                            if (NativeHelper.InternetGetConnectedState(out isConnect, 0))
                            {
                                _logonState = LogonState.Logging;
                                var lidData = EvritraIDManager.Instance.GetEvritraIDData();
                                Logger.Instance.Info(ClassName, "AuthTask", "lidusername=" + lidData?.EvritraID + ", hasLidToken=" + !string.IsNullOrEmpty(lidData?.Token));
                                if (lidData == null || string.IsNullOrEmpty(lidData.EvritraID))
                                {
                                    //lid未登录则，获取anonym token
                                    _activeToken = HttpRequestAgent.GetAccessTokenAnonymous(out expireTime, out errCode);
                                    _logonState = LogonState.Logout;
                                    // A value of -1 makes the next WaitAny wait with no timeout,
                                    // so the anonymous token is not refreshed until a pass is
                                    // requested, for example by UpdateEvritraIdStatus or
                                    // IsVsiAvailable.
                                    waitTime = -1;
                                    VoicePropertyManager.Instance.UpdateProperty(lidData == null ? "" : lidData.EvritraID, _activeToken);

                                    // Subscribers run on a thread-pool task and read _activeToken
                                    // when they execute, so a later pass may already have replaced
                                    // it.
                                    Task.Run(() =>
                                    {
                                        this.ECUITokenChanged?.Invoke(true, _activeToken);
                                    });

                                    continue;
                                }
                                else
                                {
                                    // With an account ID but no stored token, or when the
                                    // signed-in request returns nothing, control falls through to
                                    // the log line and the failure backoff.
                                    if (string.IsNullOrEmpty(lidData.Token) == false)
                                    {
                                        _activeToken = HttpRequestAgent.GetAccessTokenLid(lidData.Realm, lidData.Token, out hexToken, out expireTime, out errCode);
                                        if (string.IsNullOrEmpty(_activeToken) == false)
                                        {
                                            _logonState = LogonState.Logon;
                                            _EvritraUserId = lidData.EvritraID;
                                            Logger.Instance.Info(ClassName, "AuthTask", "Connect VSI SUCCESS");
                                            // The refresh interval follows expireTime in seconds.
                                            // For example, 7200 gives (7200-600)*1000 = 6600000
                                            // ms, refreshing 10 minutes early; 1800 gives 1800000
                                            // ms, refreshing at expiry; 0 or less waits until
                                            // signalled.
                                            if (expireTime >= 3600)
                                            {
                                                waitTime = (expireTime - 600) * 1000;
                                            }
                                            else if (expireTime <= 0)
                                            {
                                                waitTime = -1;
                                            }
                                            else
                                            {
                                                waitTime = expireTime * 1000;
                                            }
                                            VoicePropertyManager.Instance.UpdateProperty(lidData == null ? "" : lidData.EvritraID, _activeToken);

                                            Task.Run(() =>
                                            {
                                                this.ECUITokenChanged?.Invoke(false, _activeToken);
                                            });

                                            continue;
                                        }
                                    }
                                    Logger.Instance.Info(ClassName, "AuthTask", $"Get Token Failed, error={errCode}");
                                }
                            }
                            // Failure backoff in milliseconds: values below 10000, including -1,
                            // become 10000; values above 1000000 are cut to 1000000; all others
                            // double. Starting from 10000 it runs 20000, 40000 up to 1280000, then
                            // 1000000, then alternates with 2000000.
                            _logonState = LogonState.Logout;
                            if (waitTime > 1000000) {
                                waitTime = 1000000;
                            } else if (waitTime < 10000) {
                                waitTime = 10000;
                            } else {
                                waitTime = waitTime * 2;
                            }
                            Logger.Instance.Info(ClassName, "AuthTask", $"Internet not connect, wait {waitTime}s");
                        }

                    }
                    catch (Exception e)
                    {
                        // Any exception ends the loop after logging. _authTask is then cleared, so
                        // the next call starts a new loop.
                        Logger.Instance.Error(ClassName, "AuthTask", e.Message);
                    }
                    Logger.Instance.Info(ClassName, "AuthTask", "Quit AUTH task");
                    _authTask = null;
                });
            }
            //启动任务后，尝试重新认证一次
            _authEventHandles[1].Set();
            if (isWait)
            {
                try
                {
                    // Reset followed by WaitOne waits for the loop's next Set, which happens at
                    // the start of its following pass. It returns true only if that pass ended
                    // signed in.
                    _connectEventHandle.Reset();
                    if(_connectEventHandle.WaitOne(10000)) {
                        return _logonState == LogonState.Logon;
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, "AuthAndConnectCui", e.Message);
                }
                return false;
            }
            // Without isWait, true only means a pass was requested, not that a token was obtained.
            return true;
        }

        /// <summary>
        /// VSI事件入口
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="message"></param>
        /// <param name="value"></param>
        private void OnVsiEvent(RecognizeEventType evt, string message, int value)
        {
            Logger.Instance.Debug(ClassName, "OnVsiMessageEvent", $"type{evt}, msg={message}");
            try
            {
                // Each event is forwarded to VoiceTranslationStatusManager. Error, alarm and
                // device_unavailable also pass the message as the third argument, while
                // sound_intensity forwards only value.
                switch (evt)
                {
                    case RecognizeEventType.transcribe_start:
                        Evritra.Voice.Common.Logger.Instance.Info(ClassName, "OnRecognizeEvent", $"RecognizeEventType: {evt}, message is {message}");
                        VoiceTranslationStatusManager.Instance.SetStatus(evt, message, null, null);
                        break;
                    case RecognizeEventType.transcribe_data:
                        VoiceTranslationStatusManager.Instance.SetStatus(evt, message, null, null);
                        break;
                    case RecognizeEventType.transcribe_stop:
                        Evritra.Voice.Common.Logger.Instance.Info(ClassName, "OnRecognizeEvent", $"RecognizeEventType: {evt}, message is {message}");
                        VoiceTranslationStatusManager.Instance.SetStatus(evt, message, null, null);
                        break;
                    case RecognizeEventType.transcribe_error:
                    case RecognizeEventType.transcribe_alarm:
                    case RecognizeEventType.device_unavailable:
                        Evritra.Voice.Common.Logger.Instance.Warn(ClassName, "OnRecognizeEvent", $"RecognizeEventType: {evt}, message is {message}");
                        VoiceTranslationStatusManager.Instance.SetStatus(evt, message, message, null);
                        break;
                    case RecognizeEventType.sound_intensity:
                        VoiceTranslationStatusManager.Instance.SetSoundIntensity(value);
                        break;
                    default:
                        Evritra.Voice.Common.Logger.Instance.Info(ClassName, "OnRecognizeEvent", $"RecognizeEventType: {evt}, message is {message}");
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the status manager are logged here and not rethrown to
                // VsiClient.
                Evritra.Voice.Common.Logger.Instance.Error(ClassName, "OnRecognizeEvent", $"RecognizeEventType: {evt.ToString()} Exception: {e.Message}");
            }
        }

        /// <summary>
        /// 切换输入，输出设备
        /// </summary>
        /// <param name="device_type">音频设备类型：input、out</param>
        /// <param name="device_id">设备ID</param>
        ///<returns>true：成功； false:失败</returns> 
        public bool ChangeDevice(VoiceSourceType device_type, string device_id = "")
        {
            // A null ID becomes an empty string, so the device checks and the native call never
            // receive null.
            if (device_id == null)
            {
                device_id = "";
            }
            // Input and output IDs are checked against present microphones or speakers before
            // switching; any other device type goes straight to the native call.
            if (device_type == VoiceSourceType.InputSource && CoreAudioWrapper.IsFindMicDevice(device_id) == false)
            {
                return false;
            }
            if (device_type == VoiceSourceType.OutputSource && CoreAudioWrapper.IsFindSpeakerDevice(device_id) == false)
            {
                return false;
            }
            // The enum value is cast to uint and passed to the native layer as the device type
            // code.
            return NativeModelWrapper.ChangeAudioDevice((uint)device_type, device_id);

        }

        /// <summary>
        /// 根据设备类型切换音频来源
        /// </summary>
        /// <param name="inputSource">1：麦克风，2扬声器</param>
        /// <returns></returns> 
        public bool ChangeAudioSource(VoiceSourceType inputSource)
        {
            // Passed straight to the native layer, with no initialization check.
            return NativeModelWrapper.ChangeAudioSource((uint)inputSource);

        }
    }
}
