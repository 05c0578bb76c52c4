using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceViewModel.ViewModel.Feedback
{
    /// <summary>
    /// The feedback (comment) prompt that the tray asks for on each click. The program holds no
    /// feedback screen, so it only logs the request: the tray's own button choice decides what a
    /// click opens.
    /// </summary>
    public class FeedbackRaise
    {
        private const string ClassName = nameof(FeedbackRaise);
        private static readonly FeedbackRaise _instance = new FeedbackRaise();

        public static FeedbackRaise Instance => _instance;

        public void ShowCommentWindow()
        {
            Logger.Instance.Info(ClassName, "ShowCommentWindow", "No feedback screen to show");
        }
    }
}
