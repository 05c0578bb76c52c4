using System;
using System.Windows.Input;

namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// The banner shown above the transcription: a text, an optional link and what the link and
    /// the close button do.
    /// </summary>
    public class NotificationInfo
    {
        public string PreText { get; set; }
        public string LinkText { get; set; }
        public bool AutoHide { get; set; }
        public int AutoHideTime { get; set; }
        public bool AutoRestart { get; set; }
        public Action HyperLinkAction { get; set; }
        public Action CloseNotifiCationAction { get; set; }

        public ICommand HyperLinkCommand => new DelegateCommand(obj => HyperLinkAction?.Invoke());

        public ICommand CloseNotificationCommand => new DelegateCommand(obj => CloseNotifiCationAction?.Invoke());
    }
}
