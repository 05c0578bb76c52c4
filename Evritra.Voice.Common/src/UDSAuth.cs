/*
 * Signs the user in to the UDS account service and keeps an OAuth access token current for code
 * that reads Token and IsAuthed. AuthorizeAsync runs BeginAuthUDS, which follows the service's
 * redirects by hand in two passes and then trades the resulting code for tokens. The first pass
 * collects a session cookie and a context value. The second uses them with the supplied wust and
 * realm to obtain an authorization code. Private fields carry state from step to step, so the
 * steps must run in that order. A five-minute timer then checks the stored expiry dates and either
 * refreshes the access token or signs out.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Evritra.Voice.Common.Http;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using Newtonsoft.Json.Linq;
using System.Timers;
using Evritra.Voice.Common;

namespace Evritra.Voice.Common
{
    public class UDSAuth
    {
        private static readonly string ClassName = "UDSAuth";
        /// <summary>
        /// Guards only the creation of the singleton in Instance.
        /// </summary>
        private static readonly object _lock = new object();
        private static UDSAuth _instance = null;
        private static string AuthHost = string.Empty;
        private static readonly string UdsRealm = "EvritraConsumer";
        public static readonly string ClientId = "meeting-assistant-win";
        private static readonly string AuthRedirectUrl = ClientId + "://token";

        /// <summary>
        /// Double-checked locking. The unlocked null test skips the lock once the instance exists,
        /// and the second test inside the lock stops two threads that both saw null from creating
        /// two instances.
        /// </summary>
        public static UDSAuth Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new UDSAuth();
                        }
                    }
                }
                return _instance;
            }
        }

        // 这里用lidwust替代
        private string _lidWust = string.Empty;
        // 这里用lidrealm替代
        private string _lidRealm = string.Empty;

        private string _cookie = string.Empty;
        private string _lid_cxt = string.Empty;
        private string _authCode = string.Empty;
        private string _refreshToken = string.Empty;
        private string _access_token = string.Empty;
        /// <summary>
        /// Empty before authorization and after Unauth. Otherwise it holds the latest token from
        /// GetAccessToken, including one set by the timer refresh.
        /// </summary>
        public string Token
        {
            get
            {
                return _access_token;
            }
        }

        /// <summary>
        /// Lifetimes in seconds from the last token response. They are -1 before any response and
        /// reset to 0 once turned into expiry dates, so dates are only recomputed after a fresh
        /// response sets them again.
        /// </summary>
        private int _expiresIn = -1;
        private int _refreshExpiresIn = -1;
        private bool _isAuthed = false;
        /// <summary>
        /// True only while _isAuthed is set and the clock has not passed _tokenExpireDate. That
        /// date starts at construction time, so this stays false until a token response with
        /// positive lifetimes moves it forward.
        /// </summary>
        public bool IsAuthed
        {
            get
            {
                // 稳妥起见再判断下过时间
                if (DateTime.Now > _tokenExpireDate)
                {
                    return false;
                }
                return _isAuthed;
            }
        }
        private DateTime _tokenExpireDate = DateTime.Now;
        private DateTime _refreshExpireDate = DateTime.Now;

        /// <summary>
        /// Calls OnRefreshTokenTimerTick every five minutes once AuthorizeAsync starts it; Unauth
        /// stops it.
        /// </summary>
        private System.Timers.Timer _tokenExpireTimer;

        /// <summary>
        /// Picks the QA or production account host from ServerSetting.IsPVT(). AuthHost is static,
        /// so each construction overwrites it for every URL built afterwards.
        /// </summary>
        public UDSAuth()
        {
            if (ServerSetting.IsPVT())
            {
                AuthHost = "https://account.qa.uds.example";
            }
            else
            {
                AuthHost = "https://account.uds.example";
            }

            _tokenExpireTimer = new System.Timers.Timer();
            if (_tokenExpireTimer != null)
            {
                _tokenExpireTimer.Elapsed += new ElapsedEventHandler(OnRefreshTokenTimerTick);
                _tokenExpireTimer.Interval = 5 * 60 * 1000;// 5 minutes
            }
        }

        /// <summary>
        /// Returns true when authorized, including when a still-valid session makes BeginAuthUDS
        /// return at once. Exceptions are logged and give false.
        /// </summary>
        public async Task<bool> AuthorizeAsync(string lidWust, string lidRealm)
        {
            bool ret = false;
            Logger.Instance.Info(ClassName, "BeginAuth", $"lidRealm={lidRealm}");
            try
            {
                ret = await BeginAuthUDS(lidWust, lidRealm);
                // Dates are set only when the token response carried both lifetimes. On the
                // early-return path the lifetimes were already reset to 0, so the dates and the
                // timer are left as they are.
                if (ret && _expiresIn>0 && _refreshExpiresIn>0)
                {
                    // 给30分钟时间去刷新Token
                    _tokenExpireDate = DateTime.Now + TimeSpan.FromSeconds(_expiresIn - 30*60);
                    // Example: expires_in 36000 s gives an access expiry 34200 s (9.5 h) from now.
                    // refresh_expires_in 2592000 s (30 days) minus 36000 s gives 29 days 14 h. A
                    // refresh lifetime under 36000 s puts this date in the past, so the first tick
                    // signs out.
                    _refreshExpireDate = DateTime.Now + TimeSpan.FromSeconds(_refreshExpiresIn - 10 * 60 * 60);
                    _tokenExpireTimer?.Start();
                    _expiresIn = _refreshExpiresIn = 0;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "BeginAuth", e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Stops the refresh timer and clears both tokens, so IsAuthed turns false. The expiry
        /// dates, cookie, context and code are kept until the next BeginAuthUDS.
        /// </summary>
        public void Unauth()
        {
            _tokenExpireTimer?.Stop();
            _refreshToken = string.Empty;
            _access_token = string.Empty;
            _isAuthed = false;
        }

        /// <summary>
        /// The steps share state through fields: the context from the first pass goes into the code
        /// request URL, and the code goes into the token request body. Each step's result is
        /// checked before the next runs. An early failure returns false without setting _isAuthed.
        /// </summary>
        private async Task<bool> BeginAuthUDS(string lidWust, string lidRealm)
        {
            if (IsAuthed)
            {
                return true;
            }

            try
            {
                Logger.Instance.Info(ClassName, "BeginAuthUDS", "Begin and lidrealm=" + lidRealm);
                _lidRealm = lidRealm;
                _lidWust = lidWust;
                // Clearing these first stops values from an earlier run from satisfying the loop
                // conditions in the two redirect passes.
                _authCode = string.Empty;
                _lid_cxt = string.Empty;
                _cookie = string.Empty;
                // 获取lid的context因子和cookie以便于后续使用
                await GetEvritraIDCxt();
                if (string.IsNullOrEmpty(_lid_cxt))
                {
                    Logger.Instance.Error(ClassName, "BeginAuthUDS", "GetEvritraIDCxt failed");
                    return false;
                }

                await GetUdsCode(lidWust);
                if (string.IsNullOrEmpty(_authCode))
                {
                    Logger.Instance.Error(ClassName, "BeginAuthUDS", "GetUdsCode failed");
                    return false;
                }

                _access_token = await GetAccessToken(false);
                if (string.IsNullOrEmpty(_access_token))
                {
                    Logger.Instance.Error(ClassName, "BeginAuthUDS", "GetAccessToken failed");
                    return false;
                }

                _isAuthed = true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "BeginAuthUDS", "Failed for " + e.Message);
            }

            Logger.Instance.Info(ClassName, "BeginAuthUDS", $"End and auth result={_isAuthed}");

            return _isAuthed;
        }

        /// <summary>
        /// Declared async void because it is a timer event handler that nothing awaits. Exceptions
        /// from the token request are caught here rather than passed to a caller.
        /// </summary>
        private async void OnRefreshTokenTimerTick(object sender, ElapsedEventArgs e)
        {
            Logger.Instance.Info(ClassName, "OnRefreshTokenTimerTick", "timer elapsed");
            // The refresh-token date is checked first. Once it has passed, no refresh request is
            // attempted and the session is dropped.
            if (DateTime.Now > _refreshExpireDate)
            {
                Logger.Instance.Warn(ClassName, "OnRefreshTokenTimerTick", "Refresh token expired");
                // 刷新Token也过期，等待重新授权
                Unauth();
                return;
            }

            // Access_token过期，主动刷新
            if (DateTime.Now > _tokenExpireDate)
            {
                Logger.Instance.Info(ClassName, "OnRefreshTokenTimerTick", "Access token expired");
                try
                {
                    _access_token = await GetAccessToken(true);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "OnRefreshTokenTimerTick", "Failed for " + ex.Message);
                    return;
                }
                // A non-empty token means the refresh succeeded. The dates move forward only if
                // that response also carried both lifetimes, using the same 30-minute and 10-hour
                // margins as AuthorizeAsync.
                if (!string.IsNullOrEmpty(_access_token))
                {
                    if (_expiresIn > 0 && _refreshExpiresIn > 0)
                    {
                        _tokenExpireDate = DateTime.Now + TimeSpan.FromSeconds(_expiresIn - 30 * 60);
                        _refreshExpireDate = DateTime.Now + TimeSpan.FromSeconds(_refreshExpiresIn - 10 * 60 * 60);
                        _expiresIn = _refreshExpiresIn = 0;
                    }
                }
                else
                {
                    // After Unauth, IsAuthed is false and a new AuthorizeAsync call is needed.
                    Logger.Instance.Warn(ClassName, "OnRefreshTokenTimerTick", "Refresh the acccess token failed");
                    Unauth();
                }
            }
        }

        // 获取cookie和context
        private async Task GetEvritraIDCxt()
        {
            Logger.Instance.Info(ClassName, "GetEvritraIDCxt", "Begin");
            // Starts an OpenID Connect authorization-code request with offline_access scope; the
            // server answers with redirects that the loop below follows.
            string url = $"{AuthHost}/auth/realms/{UdsRealm}/protocol/openid-connect/auth?client_id={ClientId}&redirect_uri={AuthRedirectUrl}&response_type=code&scope=offline_access&kc_locale=zh-CN";

            // Loop to catch cookie and context
            do
            {
                // Each hop is fetched with auto-redirect off so the Set-Cookie and Location
                // headers can be read. The loop ends on any status other than 302 or 303, on
                // missing headers, once lenovoid.ctx appears in a Location query, or when Location
                // is empty.
                HttpResult result = await HTTPGETWithCookie(url);
                if ((result.StatusCode != System.Net.HttpStatusCode.Redirect && result.StatusCode != System.Net.HttpStatusCode.RedirectMethod) || result.Headers == null)
                {
                    break;
                }
                // Get cookie from header
                string strCookie = result.Headers["Set-Cookie"];
                // Only the last Set-Cookie header seen is kept, and it is sent whole as the Cookie
                // header on later requests.
                if (strCookie != null)
                {
                    _cookie = strCookie;
                }
                url = result.Headers["Location"];
                // 从url中的头获取context、authCode数据
                SetContextAndCode(url);

            } while (string.IsNullOrEmpty(_lid_cxt) && !string.IsNullOrEmpty(url));
            Logger.Instance.Info(ClassName, "GetEvritraIDCxt", $"End and lid_cxt={_lid_cxt} ");
        }

        // 获取Code和context
        private async Task GetUdsCode(string lidSt)
        {
            Logger.Instance.Info(ClassName, "GetUdsCode", "Begin");
            // The broker endpoint takes the context from the first pass together with the wust and
            // realm. Its redirects are followed the same way until a Location query holds code;
            // this pass sends the stored cookie but does not update it.
            string url = $"{AuthHost}/auth/realms/{UdsRealm}/broker/evritra-passport-oidc/endpoint?lenovoid.ctx={_lid_cxt}&lenovoid.wust={lidSt}&lenovoid.action=native&lenovoid.realm={_lidRealm}";

            // Loop to catch cookie and context
            do
            {
                HttpResult result = await HTTPGETWithCookie(url);
                if ((result.StatusCode != System.Net.HttpStatusCode.Redirect && result.StatusCode != System.Net.HttpStatusCode.RedirectMethod) || result.Headers == null)
                {
                    break;
                }
                url = result.Headers["Location"];
                // 从url中的头获取context、authCode数据
                SetContextAndCode(url);
            } while (string.IsNullOrEmpty(_authCode) && !string.IsNullOrEmpty(url));

            Logger.Instance.Info(ClassName, "GetUdsCode", $"End and authCode received={!string.IsNullOrEmpty(_authCode)} ");
        }

        /// <summary>
        /// Exchanges the authorization code, or with isRefresh the stored refresh token, at the
        /// token endpoint using a form-encoded body. The values are appended as they are, without
        /// URL encoding.
        /// </summary>
        private async Task<string> GetAccessToken(bool isRefresh)
        {
            Logger.Instance.Info(ClassName, "GetAccessToken", "Begin");
            StringBuilder requestBody = new StringBuilder();
            string url = $"{AuthHost}/auth/realms/{UdsRealm}/protocol/openid-connect/token";

            string strGrantType = isRefresh ? "refresh_token" : "authorization_code";
            requestBody.Append($"grant_type={strGrantType}&client_id={ClientId}");
            if (isRefresh)
            {
                requestBody.Append($"&refresh_token={_refreshToken}");
            }
            else
            {
                requestBody.Append($"&code={_authCode}");
            }
            requestBody.Append($"&redirect_uri={AuthRedirectUrl}");

            Logger.Instance.Info(ClassName, "GetAccessToken", $"requestUrl={url}");
            Logger.Instance.Info(ClassName, "GetAccessToken", $"grantType={strGrantType}");

            // Cleared first so that a non-200 status or an empty body returns an empty token,
            // which callers treat as failure.
            _access_token = string.Empty;

            HttpRequest httpRequest = new HttpRequest(url);
            httpRequest.HttpWebRequest.ContentType = "application/x-www-form-urlencoded";
            HttpResult result = await httpRequest.PostSrtingRequestAsync(requestBody.ToString());
            if (result.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string returnstr = result.Result;
                if (returnstr != null)
                {
                    JObject res = JObject.Parse(returnstr);
                    // Both tokens are replaced from the response. int.Parse throws on a
                    // non-integer lifetime, and that exception reaches the caller's catch.
                    _access_token = res["access_token"]?.ToString();
                    _refreshToken = res["refresh_token"]?.ToString();
                    string expiredotkenPeriod = res["expires_in"]?.ToString();
                    if (!string.IsNullOrEmpty(expiredotkenPeriod))
                    {
                        _expiresIn = int.Parse(expiredotkenPeriod);
                    }

                    string expiredRefreshPeriod = res["refresh_expires_in"]?.ToString();
                    if (!string.IsNullOrEmpty(expiredRefreshPeriod))
                    {
                        _refreshExpiresIn = int.Parse(expiredRefreshPeriod);
                    }
                }
            }

            Logger.Instance.Info(ClassName, "GetAccessToken", "End");
            return _access_token;
        }

        // Cookie相关HTTP请求
        private async Task<HttpResult> HTTPGETWithCookie(string url)
        {
            // Only the part before '?' is logged, which keeps the context, wust and code query
            // values out of the log.
            Logger.Instance.Info(ClassName, "HTTPGETWithCookie", "Begin and url is " + url?.Split('?')[0]);
            Dictionary<string, string> headers = null;
            // With no cookie yet, headers stays null and the request is sent without one.
            if (!string.IsNullOrEmpty(_cookie))
            {
                headers = new Dictionary<string, string> { { "Cookie", _cookie } };
            }
            HttpRequest httpRequest = new HttpRequest(url, headers);
            httpRequest.HttpWebRequest.AllowAutoRedirect = false;
            return await httpRequest.GetRequestAsync();
        }


        // 修改Context、AuthCode
        private void SetContextAndCode(string location)
        {
            // A field is overwritten only when its key is in the query, so a later hop without ctx
            // or code keeps the value found earlier. A null Location, as when the header is
            // missing, changes nothing.
            if (location == null)
            {
                return;
            }
            var queries = GetUriQueries(location);
            if (queries != null)
            {
                if (queries.Keys.Contains("lenovoid.ctx"))
                {
                    _lid_cxt = queries["lenovoid.ctx"];
                }
                if (queries.Keys.Contains("code"))
                {
                    _authCode = queries["code"];
                }
            }
        }

        // 获取key-value列表
        private Dictionary<string, string> GetUriQueries(string queryStr)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            queryStr = queryStr.Substring(queryStr.IndexOf('?') + 1);
            string[] keyValPairs = queryStr.Split('&');
            if (keyValPairs.Length != 0)
            {
                foreach (var keyVal in keyValPairs)
                {
                    // Pieces without '=' are skipped, and only the text between the first and
                    // second '=' becomes the value. Values are not URL-decoded. A repeated key
                    // makes Add throw, and the exception reaches BeginAuthUDS's catch.
                    string[] key = keyVal.Split('=');
                    if (key.Length > 1)
                    {
                        query.Add(key[0], key[1]);
                    }
                }
            }
            return query;
        }
    }
}
