using System.Windows.Controls;
using Evritra.Voice.VoiceViewModel;

namespace Evritra.Voice.MeetingAssistant.Views.MeetingViews
{
    /// <summary>
    /// The live transcription and translation of the running meeting, sentence by sentence.
    /// </summary>
    public partial class TranslateView : UserControl
    {
        public TranslateView()
        {
            InitializeComponent();
            DataContext = ViewModelManager.Instance.TranslateViewModelInstance;
        }
    }
}
