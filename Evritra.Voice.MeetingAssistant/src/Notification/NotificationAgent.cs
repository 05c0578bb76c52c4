using System;
using System.Windows;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.Model;

namespace Evritra.Voice.Notification
{
    /// <summary>
    /// The program's notifications, shown as toast windows (CustomToastWindow); the UWP toast toolkit does not
    /// target net48. Each toast's outcome is raised as ActionEvent in the toast-argument form "action=&lt;outcome&gt;;view=&lt;name&gt;"
    /// that EntryPoint reads after -ToastActivated: "dismiss" when the toast is closed without a choice.
    /// </summary>
    public class NotificationAgent
    {
        private const string ClassName = nameof(NotificationAgent);

        private static readonly Lazy<NotificationAgent> _instance = new Lazy<NotificationAgent>(() => new NotificationAgent());

        public static NotificationAgent Instance => _instance.Value;

        public event Action<string> ActionEvent;

        private NotificationAgent()
        {
        }

        /// <summary>
        /// A plain toast; view names it in its ActionEvent (null: "toast").
        /// </summary>
        public void ShowUWPUpgradeToast(string title, string text, string view)
        {
            Show(title, text, null, null, view ?? "toast", false);
        }

        public void ShowOpenOOBEConfirmNotify(ChangeViewEventArgs args)
        {
            ShowArgs(args, false);
        }

        public void ShowOpenMeetingNotify(ChangeViewEventArgs args)
        {
            ShowArgs(args, false);
        }

        public void ShowCommonNotify(ChangeViewEventArgs args)
        {
            ShowArgs(args, false);
        }

        /// <summary>
        /// Waits for the user: true for the yes button, false for the no button, null when closed otherwise.
        /// </summary>
        public bool? ShowUsersPromptToast(ChangeViewEventArgs args)
        {
            return ShowArgs(args, true);
        }

        private bool? ShowArgs(ChangeViewEventArgs args, bool wait)
        {
            string message = string.IsNullOrEmpty(args.SubMessage) ? args.MainMessage : args.MainMessage + "\n" + args.SubMessage;
            return Show(args.Title, message, args.YesBtn_Text, args.NoBtn_Text, args.ToView.ToString(), wait);
        }

        private bool? Show(string title, string message, string yesText, string noText, string view, bool wait)
        {
            Logger.Instance.Info(ClassName, "Show", "view={0}, wait={1}", view, wait);
            // Callers may raise notifications from timer threads; the window lives on the UI thread.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var toast = new CustomToastWindow(title, message, yesText, noText);
                toast.Closed += (s, e) => ActionEvent?.Invoke($"action={toast.Action};view={view}");
                if (!wait)
                {
                    toast.Show();
                    return null;
                }
                toast.ShowDialog();
                return toast.Action == "yes" ? true : toast.Action == "no" ? false : (bool?)null;
            });
        }
    }
}
