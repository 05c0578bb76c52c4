/*
 * Defines two enums, a web login status and a cancellation page step, each starting at 0 with the
 * later members numbered upward implicitly.
 */
using System.Timers;
using Microsoft.Web.WebView2.Wpf;
using Evritra.Voice.DataModels;
using Newtonsoft.Json.Linq;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Views.EvritraID
{
    public enum LIDPRCWebLoginStatus
    {
        UnKnow = 0,
        Logout,
        Login,
        Offline,
        /// <summary>
        /// Implicitly 4, after Offline at 3; Refreshing is 5.
        /// </summary>
        Wust_Expired,
        Refreshing
    }
    public enum LIDPRCCancellationMode
    {
        InstructionPage = 0,
        ValidationPage,
        ConfirmationPage,
        CancellationPage,
        ResultPage
    }
}
