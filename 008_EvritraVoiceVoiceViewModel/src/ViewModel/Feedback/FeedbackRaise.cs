using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.Model;

namespace Evritra.Voice.VoiceViewModel.ViewModel.Feedback
{
    /// <summary>
    /// Opens the feedback (comment) view through the view model manager.
    /// </summary>
    public class FeedbackRaise
    {
        private const string ClassName = nameof(FeedbackRaise);
        private static readonly FeedbackRaise _instance = new FeedbackRaise();

        public static FeedbackRaise Instance => _instance;

        public void ShowCommentWindow()
        {
            Logger.Instance.Info(ClassName, "ShowCommentWindow", "Begin");
            ViewModelManager.Instance.ChangeViewEvent?.Invoke(new ChangeViewEventArgs { ToView = VoiceViewModel.ViewType.Feedback });
        }
    }
}
