/*
 * Runs one shared sign-in session for an online ID account, hosting the sign-in, sign-out and
 * renewal pages in WebView2 windows that share one browser environment. SetEvritraIDData must be
 * called before any page opens, because every page URL reads its Realm. SetOwnerWindow then
 * creates the environment and, while auto-login is still set, opens the login page and starts a
 * background check. That check reopens the login page as a renewal once the token is older than
 * eleven hours. Each window reports through a callback that runs on a worker task, stores the
 * token and deadline, fills profile fields over HTTP, and raises the caller's login or logout
 * action.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Evritra.Voice.Common.Http;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.Common
{
    public class EvritraIDWebMgr
    {
        private static readonly string ClassName = "EvritraIDWebMgr";
        private static readonly object _lock = new object();
        private static EvritraIDWebMgr _instance = null;

        /// <summary>
        /// GetLoginURL and GetLogoutURL append their query parameters directly after the trailing
        /// '?'.
        /// </summary>
        private const string BaseUrl = "https://passport.vendor.example/cnwebauthnv3/gateway?";
        private const string CallbackUrl = "https://account.vendor.example/auth/realms/Consumer/broker/passport-oidc/endpoint";
        private const string AccountIDUrl = "https://passport.vendor.example/interserver/authen/1.2/getaccountid?";
        private const string UkiInfoUrl = "https://passport.vendor.example/uki/1.0/getukiuserinfohtml";

        private Window _ownerWindow;
        private EvritraIDData _evritraIDData;
        /// <summary>
        /// Stays true until the first login result arrives. While it is true, SetOwnerWindow starts
        /// login and the refresh loop, and LoginWebResult raises the login event even for a
        /// non-success code.
        /// </summary>
        private bool _IsLaunchAutoLogin = true;
        private Action<int> _LoginEvent;
        private Action<int> _LogoutEvent;

        /// <summary>
        /// Keeps Login from opening a second login window. Login sets it after showing a window,
        /// and LoginWebResult clears it.
        /// </summary>
        private bool _IsLogging = false;

        /// <summary>
        /// MaxValue means there is no deadline, so the refresh loop does nothing until a successful
        /// login or refresh sets one. Logout puts it back to MaxValue.
        /// </summary>
        private DateTime _tokenExpireDate = DateTime.MaxValue;
        /// <summary>
        /// Counted from the moment a token is stored. For example, a token received at 09:00
        /// becomes due for renewal at the first five-minute check after 20:00.
        /// </summary>
        private readonly TimeSpan _tokenExpireTime = TimeSpan.FromHours(11);

        /// <summary>
        /// Passed to the login, logout and refresh windows so all three share one user data folder.
        /// It is only assigned once the await in SetOwnerWindow completes.
        /// </summary>
        private CoreWebView2Environment _webView2Env;

        /// <summary>
        /// Uses a double-checked lock, so concurrent first calls still share a single instance.
        /// </summary>
        public static EvritraIDWebMgr Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new EvritraIDWebMgr();
                        }
                    }
                }
                return _instance;
            }
        }

        public EvritraIDWebMgr() { }

        /// <summary>
        /// Callers cannot await this method. The owner window and the auto-login start only after
        /// CreateAsync finishes, and the environment's language follows the current UI culture.
        /// Login runs before RefreshToken starts its loop.
        /// </summary>
        public async void SetOwnerWindow(Window owner, string userFolder)
        {
            _webView2Env = await CoreWebView2Environment.CreateAsync(null, userFolder, new CoreWebView2EnvironmentOptions(null, CultureInfoManager.CurrentUICulture.Name, null, false, null));

            _ownerWindow = owner;
            if (this._IsLaunchAutoLogin)
            {
                Login();
                RefreshToken();
            }
        }

        public void SetEvritraIDData(EvritraIDData data)
        {
            _evritraIDData = data;
        }

        /// <summary>
        /// Both actions are invoked from worker tasks, not the UI thread. The login action gets 1
        /// on success and 0 when the login window's close button is used.
        /// </summary>
        public void SetEvent(Action<int> login, Action<int> logout)
        {
            _LoginEvent = login;
            _LogoutEvent = logout;
        }

        /// <summary>
        /// Does nothing while a login window is still open; the flag is set only after the window
        /// is shown.
        /// </summary>
        public void Login()
        {
            if (!_IsLogging)
            {
                WebLoginWindow web = new WebLoginWindow(_ownerWindow, _webView2Env, GetLoginURL(), LoginWebResult);
                web.Show();

                _IsLogging = true;
            }
        }

        /// <summary>
        /// Has no open-window guard like Login, so each call opens a new logout window. The outcome
        /// arrives in LogoutWebResult.
        /// </summary>
        public void Logout()
        {
            WebLogoutWindow web = new WebLogoutWindow(_webView2Env, GetLogoutURL(), LogoutWebResult);
            web.Show();
        }

        /// <summary>
        /// Differs from the logout URL only in the action value, and both depend on the Realm of
        /// the data set through SetEvritraIDData.
        /// </summary>
        private string GetLoginURL()
        {
            return BaseUrl + "lenovoid.action=uilogin" + "&lenovoid.realm=" + _evritraIDData.Realm + "&lenovoid.cb=" + CallbackUrl + "&lenovoid.lang=zh_CN";
        }

        private string GetLogoutURL()
        {
            return BaseUrl + "lenovoid.action=uilogout" + "&lenovoid.realm=" + _evritraIDData.Realm + "&lenovoid.cb=" + CallbackUrl + "&lenovoid.lang=zh_CN";
        }

        /// <summary>
        /// Starts a single endless loop on a worker task that wakes every five minutes. Once the
        /// deadline has passed, it creates a refresh window through the dispatcher, because WPF
        /// windows must be created on the UI thread. Each check opens a refresh window until
        /// RefreshResult moves the deadline forward.
        /// </summary>
        private void RefreshToken()
        {
            Task.Run(() =>
            {
                while (true)
                {
                    Thread.Sleep(300000); // sleep 5 min
                    Logger.Instance.Info(EvritraIDWebMgr.ClassName, "Check Evritra ID expired", this._tokenExpireDate);
                    if (System.DateTime.Now > this._tokenExpireDate)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(delegate ()
                        {
                            WebRefreshWindow web = new WebRefreshWindow(_webView2Env, GetLoginURL(), RefreshResult);
                            web.Show();
                        }), null);
                    }
                }
            });
        }

        /// <summary>
        /// Only code 1 stores the new token and starts a fresh eleven-hour deadline. Any other code
        /// leaves both unchanged.
        /// </summary>
        private void RefreshResult(int code, string token)
        {
            Task.Run(delegate ()
            {
                if (code == 1)
                {
                    _tokenExpireDate = DateTime.Now + _tokenExpireTime;
                    _evritraIDData.Token = token;
                    Logger.Instance.Info(EvritraIDWebMgr.ClassName, "RefreshResult", _tokenExpireDate);
                }
            });
        }

        /// <summary>
        /// Works on a worker task, so the two lookups block there rather than on the UI thread. On
        /// code 1 it stores the token and deadline and fills nickname, avatar URL, account ID and
        /// user name before the login event fires. While auto-login is still set, a non-success
        /// code also raises the event; after that, only successes do. Both flags are cleared last,
        /// which lets the next Login call open a window.
        /// </summary>
        private void LoginWebResult(int code, string token)
        {
            Task.Run(delegate ()
            {
                if (code == 1)
                {
                    _tokenExpireDate = DateTime.Now + _tokenExpireTime;
                    _evritraIDData.Token = token;
                    GetHeadImage(token);
                    GetAccountInfo(token);
                }
                if (this._IsLaunchAutoLogin || code == 1)
                {
                    Logger.Instance.Info(EvritraIDWebMgr.ClassName, "LoginWebResult", "Callback start");
                    _LoginEvent?.Invoke(code);
                    Logger.Instance.Info(EvritraIDWebMgr.ClassName, "LoginWebResult", "Callback end");
                }
                _IsLaunchAutoLogin = false;
                _IsLogging = false;
            });
        }

        /// <summary>
        /// Clears state whatever the code is. Resetting the deadline to MaxValue idles the refresh
        /// loop, and the stored account data is wiped before the logout event fires.
        /// </summary>
        private void LogoutWebResult(int code)
        {
            Task.Run(delegate ()
            {
                _tokenExpireDate = DateTime.MaxValue;
                _evritraIDData.Reset();
                _LogoutEvent?.Invoke(code);
            });
        }

        /// <summary>
        /// Posts the token, realm, requested items and device UUID as a form body, then reads
        /// INFO.NICKNAME and INFO.URL from the JSON reply; a missing key yields null through the ?.
        /// chain. A status other than OK leaves the fields unchanged. Exceptions, including JSON
        /// parse errors, are logged and swallowed.
        /// </summary>
        private void GetHeadImage(string token)
        {
            try
            {
                Logger.Instance.Info(EvritraIDWebMgr.ClassName, "GetHeadImage", "Start");
                HttpRequest request = new HttpRequest(UkiInfoUrl);
                request.HttpWebRequest.ContentType = "application/x-www-form-urlencoded";

                StringBuilder data = new StringBuilder();
                data.Append("lpsust=" + token);
                data.Append("&realm=" + _evritraIDData.Realm);
                data.Append("&items=username;nickname;url;");
                data.Append("&deviceidtype=muuid");
                data.Append("&deviceid=" + NativeModelWrapper.DeviceUUID);
                // Calling .Result blocks this worker thread until the POST completes.
                HttpResult response = request.PostSrtingRequestAsync(data.ToString()).Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string result = response.Result;
                    if (result != null)
                    {
                        JObject json = JObject.Parse(result);
                        if (json != null)
                        {
                            _evritraIDData.NickName = json?["INFO"]?["NICKNAME"]?.ToString();
                            _evritraIDData.HeadImageUrl = json?["INFO"]?["URL"]?.ToString();
                        }
                        Logger.Instance.Info(EvritraIDWebMgr.ClassName, "GetHeadImage", "Success");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(EvritraIDWebMgr.ClassName, "GetAccountInfo", ex.Message);
            }
        }

        /// <summary>
        /// Sends the realm and token as query parameters of a GET request, then pulls AccountID and
        /// Username out of the reply by plain text search; a missing tag yields an empty string.
        /// </summary>
        private void GetAccountInfo(string token)
        {
            try
            {
                Logger.Instance.Info(EvritraIDWebMgr.ClassName, "GetAccountInfo", "Start");
                string url = AccountIDUrl + "realm=" + _evritraIDData.Realm + "&lpsust=" + token;
                HttpRequest request = new HttpRequest(url);
                request.HttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                HttpResult response = request.GetRequestAsync().Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string result = response.Result;
                    _evritraIDData.EvritraID = SubString(result, "<AccountID>", "</AccountID>");
                    _evritraIDData.UserName = SubString(result, "<Username>", "</Username>");
                    Logger.Instance.Info(EvritraIDWebMgr.ClassName, "GetAccountInfo", "Success");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(EvritraIDWebMgr.ClassName, "GetAccountInfo", ex.Message);
            }
        }

        /// <summary>
        /// Returns the text between the first startStr and the next endStr after it, or empty. For
        /// "x&lt;A&gt;42&lt;/A&gt;" with "&lt;A&gt;" and "&lt;/A&gt;": startIndex is 1, then moves
        /// to 4; endIndex is 6; the length is 2, giving "42". A source that begins with startStr at
        /// index 0 also returns empty.
        /// </summary>
        private string SubString(string source, string startStr, string endStr)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            int startIndex = source.IndexOf(startStr);
            if (startIndex <= 0)
            {
                return string.Empty;
            }
            startIndex += startStr.Length;

            int endIndex = source.IndexOf(endStr, startIndex);
            if (endIndex <= 0)
            {
                return string.Empty;
            }

            int length = endIndex - startIndex;
            return source.Substring(startIndex, length);
        }
    }
}
