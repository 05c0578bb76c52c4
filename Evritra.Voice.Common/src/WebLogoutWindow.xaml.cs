/*
 * Loads the sign-out page in a WebView2 window at the screen's top-left corner. As soon as a
 * navigation URL carries the token parameter that the login window also watches for, it reports
 * code 1 and closes.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows;

namespace Evritra.Voice.Common
{
    public partial class WebLogoutWindow : Window
    {
        private readonly string ClassName = "WebLogoutWindow";

        private Action<int> WebLogoutResult;

        public WebLogoutWindow(CoreWebView2Environment env, string url, Action<int> result)
        {
            InitializeComponent();
            LogoutWeb.EnsureCoreWebView2Async(env);
            this.Left = 0;
            this.Top = 0;
            LogoutWeb.Source = new Uri(url);
            WebLogoutResult = result;

            Logger.Instance.Debug(ClassName, "Initialize", "Start:" + url);
        }

        private void NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Logs only the part of the URL before the token parameter, so the token value is
            // never written.
            Logger.Instance.Debug(ClassName, "Navigation", "URL:" + (e.Uri.Contains("lenovoid.wust") ? e.Uri.Substring(0, e.Uri.IndexOf("lenovoid.wust")) : e.Uri));
            if (e.Uri.Contains("lenovoid.wust"))
            {
                WebLogoutResult?.Invoke(1);
                this.Close();
            }
        }
    }
}
