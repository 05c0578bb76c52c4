/*
 * Shows the sign-in page in a WebView2 control sized and placed over the owner window, and watches
 * every navigation for the URL parameter named by WustFlag. When that parameter appears, the
 * window reports code 1 with its value and closes. The close button reports code 0 with a null
 * token. Both outcomes go to the one result action given to the constructor.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows;

namespace Evritra.Voice.Common
{
    public partial class WebLoginWindow : Window
    {
        private readonly string ClassName = "WebLoginWindow";
        private const string WustFlag = "lenovoid.wust";

        private Action<int, string> WebLoginResult;

        /// <summary>
        /// The environment passed in is the one shared with the logout and refresh windows, so the
        /// page sees the same browser session.
        /// </summary>
        public WebLoginWindow(Window owner, CoreWebView2Environment env, string url, Action<int, string> result)
        {
            InitializeComponent();
            LoginWeb.EnsureCoreWebView2Async(env);
            this.Owner = owner;
            LoginWeb.Source = new Uri(url);
            WebLoginResult = result;

            Logger.Instance.Debug(ClassName, "Initialize", "Start:" + url);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            WebLoginResult?.Invoke(0, null);
            this.Close();
        }

        private void NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // The logged URL is cut just before the WustFlag parameter, so the token value never
            // reaches the log.
            Logger.Instance.Debug(ClassName, "Navigation", "URL:" + (e.Uri.Contains(WustFlag) ? e.Uri.Substring(0, e.Uri.IndexOf(WustFlag)) : e.Uri));
            if (e.Uri.Contains(WustFlag))
            {
                this.GetEvritraIDWust(e.Uri);
                WebLoginResult?.Invoke(1, this.GetEvritraIDWust(e.Uri));
                this.Close();
            }
        }

        /// <summary>
        /// Same parsing as the refresh window: the value after WustFlag and "=" ends at the next
        /// "&amp;", or at the end of the URL when none follows.
        /// </summary>
        private string GetEvritraIDWust(string url)
        {
            // For a URL whose text after the flag is "=T1&x=2", startIndex lands on 'T', tmpStr is
            // "T1&x=2", and the result is "T1".
            int startIndex = url.IndexOf(WustFlag) + WustFlag.Length + 1;
            string tmpStr = url.Substring(startIndex);
            int endIndex = tmpStr.IndexOf('&');
            return endIndex < 0 ? tmpStr : tmpStr.Substring(0, endIndex);
        }

        /// <summary>
        /// Copies the owner's size and position once the window has loaded; Window_Moved repeats
        /// this whenever the window moves, so it stays over the owner.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            this.Width = Owner.Width;
            this.Height = Owner.Height;
            this.Left = this.Owner.Left;
            this.Top = this.Owner.Top;
            Logger.Instance.Debug(ClassName, "WindowLoaded", $"Left:{this.Left}, Top:{this.Top}");
        }

        private void Window_Moved(object sender, EventArgs e)
        {
            this.Width = Owner.Width;
            this.Height = Owner.Height;
            this.Left = this.Owner.Left;
            this.Top = this.Owner.Top;
            Logger.Instance.Debug(ClassName, "Window_Moved", $"Left:{this.Left}, Top:{this.Top}");
        }
    }
}
