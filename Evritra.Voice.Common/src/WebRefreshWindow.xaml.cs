/*
 * Reloads the sign-in page in a WebView2 window at the screen's top-left to obtain a new token.
 * When a navigation carries the parameter named by WustFlag, it returns code 1 with that value and
 * closes. It has no cancel button, so closing it any other way reports nothing.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows;

namespace Evritra.Voice.Common
{
    public partial class WebRefreshWindow : Window
    {
        private readonly string ClassName = "WebRefreshWindow";
        private const string WustFlag = "lenovoid.wust";

        private Action<int, string> WebLoginResult;

        /// <summary>
        /// Takes no owner window, unlike the login window, so it is fixed at the top-left corner
        /// instead of following another window.
        /// </summary>
        public WebRefreshWindow(CoreWebView2Environment env, string url, Action<int, string> result)
        {
            InitializeComponent();
            RefreshWeb.EnsureCoreWebView2Async(env);
            this.Left = 0;
            this.Top = 0;
            RefreshWeb.Source = new Uri(url);
            WebLoginResult = result;

            Logger.Instance.Debug(ClassName, "Initialize", "Start:" + url);
        }

        private void NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // The logged URL stops before the WustFlag parameter, so the token value is never
            // written.
            Logger.Instance.Debug(ClassName, "Navigation", "URL:" + (e.Uri.Contains(WustFlag) ? e.Uri.Substring(0, e.Uri.IndexOf(WustFlag)) : e.Uri));
            if (e.Uri.Contains(WustFlag))
            {
                this.GetEvritraIDWust(e.Uri);
                WebLoginResult?.Invoke(1, this.GetEvritraIDWust(e.Uri));
                this.Close();
            }
        }

        /// <summary>
        /// The +1 skips the "=" after the flag. The value ends at the next "&amp;", or at the
        /// end of the URL when none follows.
        /// </summary>
        private string GetEvritraIDWust(string url)
        {
            int startIndex = url.IndexOf(WustFlag) + WustFlag.Length + 1;
            string tmpStr = url.Substring(startIndex);
            int endIndex = tmpStr.IndexOf('&');
            return endIndex < 0 ? tmpStr : tmpStr.Substring(0, endIndex);
        }
    }
}
