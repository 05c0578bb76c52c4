/*
 * Checks that the account signed in through a WebView2 login page matches the user id held by
 * EvritraIDManager. Validate shows and closes a throwaway login window, then shows a modal one
 * whose LoginCallback delivers a token, a wust value and the page's cookie manager.
 * LoginCallbackHandle stores these in a fresh EvritraID and awaits GetAccountID, which fetches and
 * parses the account XML. It then compares ids in ValidateEvritraID, raises ValidationResult and
 * deletes all cookies. An empty token only sets Logout status and returns, so no ValidationResult
 * is raised and no cookies are deleted on that path.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Evritra.Voice.Common;
using Microsoft.Web.WebView2.Core;

namespace Evritra.Voice.MeetingAssistant.Views.EvritraID
{
    public class LIDPRCWebValidator
    {
        private static readonly string ClassName = "LIDPRCWebValidator";
        private const string BaseUrl = "https://passport.example/cnwebauthnv3/";

        private const string Callback_URL =
            "https://account-auth.example/auth/realms/Consumer/broker/passport-oidc/endpoint";

        private const string AccountID_URL = "https://passport.example/interserver/authen/1.2/getaccountid";

        /// <summary>
        /// Set only by LoginCallbackHandle: Logout for an empty token, Login otherwise.
        /// </summary>
        public LIDPRCWebLoginStatus LoginStatus { get; set; }

        /// <summary>
        /// Raised only after a non-empty token, with true when the fetched account id equals
        /// EvritraIDManager's user id.
        /// </summary>
        public event Action<bool> ValidationResult;

        public string S_RealmID
        {
            get { return "YOUR_REALM_ID"; }
        }

        /// <summary>
        /// Replaced with a new object at the start of every Validate and every login callback, so
        /// earlier references go stale.
        /// </summary>
        public LIDPRCWebData EvritraID { get; private set; }

        private CoreWebView2CookieManager _lidCookie;
        /// <summary>
        /// Cleared by LoginWindow_Closed, so it is null whenever no login dialog is open.
        /// </summary>
        private LIDPRCWebLoginWindow _loginWindow;

        /// <summary>
        /// Validate evritra account.
        /// </summary>
        /// <param name="owner">The owner of login windows, the same thread with caller.</param>
        public void Validate(Window owner = null)
        {
            try
            {
                Logger.Instance.Info(ClassName, nameof(Validate), "Begin");

                // 1. login
                // Check login status.
                EvritraID = new LIDPRCWebData();

                // Do something hack, the window must show at least once, for WebView2 to perform initialize, like set cookie etc.
                _loginWindow = new LIDPRCWebLoginWindow(GetLoginURL(), false);
                _loginWindow.Show();
                _loginWindow.Close();

                // create a new popup window for login.
                _loginWindow = new LIDPRCWebLoginWindow(GetLoginURL(), true);
                // The throwaway window above gets neither this handler nor LoginCallback; only
                // this dialog feeds results back.
                _loginWindow.Closed += LoginWindow_Closed;
                if (null != owner)
                {
                    _loginWindow.Owner = owner;
                }

                // Bind handler for login window.
                _loginWindow.LoginCallback -= LoginCallbackHandle;
                // ShowDialog blocks the caller until the dialog closes. Because
                // LoginCallbackHandle is async void, the outcome arrives through ValidationResult
                // rather than through this method.
                _loginWindow.LoginCallback += LoginCallbackHandle;

                // Show login window.
                _loginWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                // Failures while creating or showing a window are only logged, and Validate
                // returns normally with EvritraID already reset.
                Logger.Instance.Error(ClassName, nameof(Validate), $"Exception={ex.Message}");
            }
        }

        /// <summary>
        /// Detaches both handlers and drops the reference, so a closed window no longer calls back
        /// into this validator.
        /// </summary>
        private void LoginWindow_Closed(object sender, EventArgs e)
        {
            _loginWindow.LoginCallback -= LoginCallbackHandle;
            _loginWindow.Closed -= LoginWindow_Closed;
            _loginWindow = null;
        }

        private string GetLoginURL()
        {
            Logger.Instance.Info(ClassName, nameof(GetLoginURL), $"Begin");
            // The realm comes from EvritraIDManager here, while the account id request uses
            // S_RealmID, so the two may differ.
            string loginURL = $"{BaseUrl}gateway?lenovoid.action=uilogin&lenovoid.realm={EvritraIDManager.Instance.GetRealm()}&lenovoid.cb={Callback_URL}";
            Logger.Instance.Info(ClassName, nameof(GetLoginURL), $"End and login url={loginURL}");
            return loginURL;
        }

        private string GetLogoutURL()
        {
            Logger.Instance.Info(ClassName, nameof(GetLogoutURL), $"Begin");
            string logoutURL = $"{BaseUrl}gateway?lenovoid.action=uilogout&lenovoid.realm={EvritraIDManager.Instance.GetRealm()}&lenovoid.cb={Callback_URL}";
            Logger.Instance.Info(ClassName, nameof(GetLogoutURL), $"End and logoutURL={logoutURL}");
            return logoutURL;
        }

        /// <summary>
        /// Called by the login window with the token, the wust value and the WebView2 cookie
        /// manager of the page that signed in.
        /// </summary>
        private async void LoginCallbackHandle(string token, string wust, CoreWebView2CookieManager lidCookieManager)
        {
            Logger.Instance.Info(ClassName, nameof(LoginCallbackHandle), $"Begin");

            if (string.IsNullOrEmpty(token))
            {
                LoginStatus = LIDPRCWebLoginStatus.Logout;

                EvritraID = new LIDPRCWebData();
                return;
            }
            else
            {
                LoginStatus = LIDPRCWebLoginStatus.Login;

                // The id starts empty and the local name is the starting value; GetAccountID
                // overwrites them only when the service returns matching elements.
                EvritraID = new LIDPRCWebData();
                EvritraID.UserID = string.Empty;
                EvritraID.UserName = EvritraIDManager.Instance.GetUserName();
                EvritraID.Token = token;
                EvritraID.Wust = wust;

                // Execution resumes here after the HTTP request, and always continues whether the
                // lookup succeeded or failed.
                await GetAccountID(wust);
            }

            // The cookie manager is kept only on the token path, because the empty-token branch
            // has already returned.
            _lidCookie = lidCookieManager;

            // If the account lookup failed, UserID is still empty, so this comparison fails.
            bool validateResult = ValidateEvritraID();

            Logger.Instance.Info(ClassName, nameof(LoginCallbackHandle),
                $"ValidateEvritraID result is {validateResult}.");

            ValidationResult?.Invoke(validateResult);

            // Cookies are deleted only after ValidationResult handlers have run.
            if (_lidCookie != null)
            {
                // Delete cookies.
                _lidCookie.DeleteAllCookies();

                Logger.Instance.Info(ClassName, nameof(LoginCallbackHandle), $"All cookies are deleted.");
            }

            Logger.Instance.Info(ClassName, nameof(LoginCallbackHandle), $"End");
        }

        /// <summary>
        /// Failures are logged and swallowed; the caller cannot tell success from failure except by
        /// the fields left in EvritraID.
        /// </summary>
        private async Task GetAccountID(string wust)
        {
            Logger.Instance.Info(ClassName, nameof(GetAccountID), $"Begin");
            try
            {
                // The wust value is passed as the lpsust parameter, and the realm comes from
                // S_RealmID, not from EvritraIDManager.
                string url = $"{AccountID_URL}?lpsust={wust}&realm={S_RealmID}";
                var httpClient = new HttpClient {BaseAddress = new Uri(url)};
                HttpResponseMessage result = await httpClient.GetAsync(url);
                // On a non-success status only the status is logged, leaving UserID empty so the
                // later comparison fails.
                if (result.IsSuccessStatusCode)
                {
                    string responseContent = await result.Content.ReadAsStringAsync();
                    Logger.Instance.Info(ClassName, nameof(GetAccountID),
                        $"Get account is content is {responseContent}");
                    ParseXml(responseContent);
                }
                else
                {
                    Logger.Instance.Error(ClassName, nameof(GetAccountID), $"Failed for {result.StatusCode}");
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(GetAccountID), $"Failed for {e.Message}");
            }

            Logger.Instance.Info(ClassName, nameof(GetAccountID), $"End");
        }

        /// <summary>
        /// Fills EvritraID from the first element of each tag, matched case-sensitively. AccountID
        /// sets UserID, Username replaces the local name, and non-empty middlename and lastname are
        /// appended with spaces. For example, Username "Ann" and lastname "Lee" give "Ann Lee".
        /// </summary>
        private void ParseXml(string xmlStr)
        {
            Logger.Instance.Info(ClassName, nameof(ParseXml), $"Begin");
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlStr);
                XmlNodeList accountIDNode = xmlDoc.GetElementsByTagName("AccountID");
                if (null != accountIDNode && accountIDNode.Count > 0)
                {
                    EvritraID.UserID = accountIDNode[0].InnerText;
                }

                accountIDNode = xmlDoc.GetElementsByTagName("Username");
                if (null != accountIDNode && accountIDNode.Count > 0)
                {
                    EvritraID.UserName = accountIDNode[0].InnerText;
                }

                accountIDNode = xmlDoc.GetElementsByTagName("middlename");
                if (null != accountIDNode && accountIDNode.Count > 0 && !string.IsNullOrEmpty(accountIDNode[0].InnerText))
                {
                    EvritraID.UserName = EvritraID.UserName + " " + accountIDNode[0].InnerText;
                }

                accountIDNode = xmlDoc.GetElementsByTagName("lastname");
                if (null != accountIDNode && accountIDNode.Count > 0 && !string.IsNullOrEmpty(accountIDNode[0].InnerText))
                {
                    EvritraID.UserName = EvritraID.UserName + " " + accountIDNode[0].InnerText;
                }

                // Falls back to the account id only when the name is still empty. That happens
                // when the local name was empty and no Username element appeared, or the Username
                // element was empty.
                if (string.IsNullOrEmpty(EvritraID.UserName))
                {
                    EvritraID.UserName = EvritraID.UserID;
                }
            }
            catch (Exception e)
            {
                // On malformed XML, fields set before the failure stay as they are.
                Logger.Instance.Error(ClassName, nameof(ParseXml), $"Failed for {e.Message}");
            }

            Logger.Instance.Info(ClassName, nameof(ParseXml), $"End");
        }

        #region Helpful

        /// <summary>
        /// Returns true only when EvritraIDManager's user id is non-empty and exactly equal, by
        /// ordinal comparison, to EvritraID.UserID.
        /// </summary>
        private bool ValidateEvritraID()
        {
            // Locking on EvritraID itself works only while no other code replaces the object
            // during the check.
            lock (EvritraID)
            {
                // 1. 获取UserID.
                string lidlvaUserID = EvritraIDManager.Instance.GetUserID();

                Logger.Instance.Info(ClassName, nameof(ValidateEvritraID),
                    $"LIDPRCWeb.UserID={EvritraID?.UserID}, LVA\'UserID={lidlvaUserID}");
                // A non-empty manager id is required first, so two empty ids never count as a
                // match.
                if (string.IsNullOrEmpty(lidlvaUserID) || string.Equals(lidlvaUserID, ""))
                {
                    Logger.Instance.Info(ClassName, nameof(ValidateEvritraID),
                        $"Can\'t get LID\'s UserID, reture false;");
                    return false;
                }
                else if (string.Equals(EvritraID?.UserID, lidlvaUserID))
                {
                    Logger.Instance.Info(ClassName, nameof(ValidateEvritraID), $"Same UserID, reture true;");
                    return true;
                }
                else
                {
                    Logger.Instance.Info(ClassName, nameof(ValidateEvritraID), $"Different UserID, reture false;");
                    return false;
                }
            }
        }
        #endregion
    }
}
