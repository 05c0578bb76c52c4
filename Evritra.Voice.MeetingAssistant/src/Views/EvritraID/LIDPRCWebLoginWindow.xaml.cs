/*
 * Hosts a WebView2 sign-in page and hands the result to LoginCallback as a token, a wust value and
 * the cookie manager. Loaded starts InitWebView, which creates a WebView2 environment and points
 * the control at the login URL. NavigationStarting then watches each navigation for the redirect
 * whose URL carries the wust parameter, reads the token cookie, reports and closes. OnClosing
 * reports only when that redirect never came, so a closed or failed login still gives one callback
 * with empty values. In hidden mode the window is sized to zero and cookies are deleted on every
 * navigation instead.
 */
namespace Evritra.Voice.MeetingAssistant.Views.EvritraID
{
    using Evritra.Voice.Common;
    using Microsoft.Web.WebView2.Core;
    using System;
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// LIDPRCWebLoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LIDPRCWebLoginWindow : Window
    {
        private static readonly string ClassName = "LIDPRCWebLoginWindow";

        private string _loginURL = "";
        private string _wust = "";
        private string _token = "";
        /// <summary>
        /// False when the window was built hidden; NavigationStarting then only clears cookies and
        /// never looks for the redirect.
        /// </summary>
        private bool _toBeShow = true;
        private CoreWebView2CookieManager _cookieManger;
        private CoreWebView2Environment _env;
        /// <summary>
        /// Set once the redirect path has called LoginCallback, so OnClosing does not call it a
        /// second time.
        /// </summary>
        private bool _isCallbackInvoked;

        /// <summary>
        /// Called with (token, wust, cookie manager); the strings stay empty when the redirect was
        /// never seen.
        /// </summary>
        public Action<string, string, CoreWebView2CookieManager> LoginCallback;

        /// <summary>
        /// get loginData.
        /// </summary>
        /// <param name="loginUrl">login url.</param>
        /// <param name="toBeShow">to be show.</param>
        public LIDPRCWebLoginWindow(string loginUrl, bool toBeShow)
        {
            InitializeComponent();
            this._loginURL = loginUrl;
            if (!toBeShow)
            {
                // A zero-size window left out of the taskbar lets the page load without the user
                // seeing it.
                Height = 0;
                Width = 0;
                RootGrid.Height = 0;
                RootGrid.Width = 0;
                ShowInTaskbar = false;
                _toBeShow = false;
            }
        }

        /// <summary>
        /// LoginWeb_NavigationStarting
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">NavigationStartingEventArgs.</param>
        private async void LoginWeb_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Only the part before '?' is logged, so the query string that carries the wust value
            // stays out of the log.
            Logger.Instance.Info(ClassName, "LoginWeb_NavigationStarting", "Begin and url=" + (e.Uri ?? string.Empty).Split('?')[0]); 
            var navigationStateKey = e.Uri;

            if (!_toBeShow)
            {
                LoginWeb.CoreWebView2.CookieManager.DeleteAllCookies();
            }
            else if (!string.IsNullOrEmpty(navigationStateKey) && navigationStateKey.Contains("lenovoid.wust="))
            {
                // Cancel is set before the first await, because the async handler hands control
                // back to WebView2 at that await.
                e.Cancel = true;
                LoginWeb.Visibility = Visibility.Hidden;
                _wust = SubString(navigationStateKey, "lenovoid.wust=", "&");
                _cookieManger = LoginWeb.CoreWebView2.CookieManager;
                string token = string.Empty;
                if(_cookieManger != null)
                {
                    // Cookies are read for the login URL, not the redirect URL; if several are
                    // named LPSWUTGT the last one wins, and if none is, token stays empty.
                    var cookieList = await _cookieManger.GetCookiesAsync(_loginURL);
                    foreach (var cookie in cookieList)
                    {
                        if (cookie.Name == "LPSWUTGT")
                        {
                            token = cookie.Value;
                        }
                    }
                }

                _token = token;
                Logger.Instance.Info(ClassName, "LoginWeb_NavigationStarting", "End and close window");
                LoginCallback?.Invoke(_token, _wust, _cookieManger);
                // The callback is done, with or without a token, so OnClosing does not report again.
                _isCallbackInvoked = true;

                Close();
            }
        }

        private string SubString(string source, string startStr, string endStr)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            // A marker that is not found (-1) or is found at index 0 gives an empty result.
            int startPosi = source.IndexOf(startStr);
            if (startPosi <= 0)
            {
                return string.Empty;
            }

            startPosi += startStr.Length;
            int endPosi = source.IndexOf(endStr, startPosi);
            // A missing end marker takes the rest of the string; e.g. "a?x=1&m=AB&y=2" with "m="
            // and "&": start 6+2=8, end 10, length 2, result "AB".
            if (endPosi <= 0)
            {
                endPosi = source.Length;
            }

            int strLength = endPosi - startPosi;
            return source.Substring(startPosi, strLength);
        }

        private async void InitWebView()
        {
            try
            {
                Logger.Instance.Info(ClassName, "InitWebView", "Begin");

                string tempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Evritra\\WellaRel Meeting Assistant\\Logoff";
                
                // The user data folder under local application data keeps this WebView2 profile
                // apart, and the page language follows the app's current UI culture.
                _env = await CoreWebView2Environment.CreateAsync(null,tempPath, new CoreWebView2EnvironmentOptions(null,CultureInfoManager.CurrentUICulture.Name));
                await LoginWeb.EnsureCoreWebView2Async(_env);

            }
            catch (Exception ex)
            {
                // After a failure the code still goes on to set Source below.
                Logger.Instance.Error(ClassName, "InitWebView", "Failed for " + ex.Message);
            }

            if (!string.IsNullOrEmpty(_loginURL))
            {
                LoginWeb.Source = new Uri(_loginURL);
            }
            else
            {
                Logger.Instance.Info(ClassName, "InitWebView", "End and close window");
                // With no URL the window closes at once, and OnClosing then reports empty token
                // and wust.
                Close();
            }

            Logger.Instance.Info(ClassName, "InitWebView", "End");
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// OnClosing
        /// </summary>
        /// <param name="e">CancelEventArgs.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing reports once to the callback unless the redirect already did, then clears
            // the cookies; errors are logged so closing goes on.
            base.OnClosing(e);
            try
            {
                if(!_isCallbackInvoked)
                {
                    LoginCallback?.Invoke(_token, _wust, _cookieManger);
                }

                _cookieManger?.DeleteAllCookies();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OnClosing", "Exception=" + ex.Message);
            }
        }

        private void LoginWeb_Loaded(object sender, RoutedEventArgs e)
        {
            // InitWebView is async void, so this handler returns before the WebView2 is ready.
            InitWebView();
        }
    }
}
