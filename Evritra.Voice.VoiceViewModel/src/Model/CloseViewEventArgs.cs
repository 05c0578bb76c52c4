/*
 * Names the view to close and the view it came from, plus a sender and a numeric value.
 */
namespace Evritra.Voice.VoiceViewModel.Model
{
    public class CloseViewEventArgs
    {
        public ViewType CloseView { get; set; }
        public ViewType FromView { get; set; }
        public object Sender { get; set; }
        public double Data { get; set; }
    }
}
