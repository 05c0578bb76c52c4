using System.Windows;

namespace Evritra.Voice.VoiceViewModel.Model
{
    /// <summary>
    /// A request to the windows to open a view or a dialog: ToView selects it, the other members
    /// carry its texts, owner, placement and payload.
    /// </summary>
    public class ChangeViewEventArgs
    {
        public ViewType ToView { get; set; }
        public ViewType FromView { get; set; }
        public ViewType Owner { get; set; }
        public ViewType SettingSubView { get; set; }
        public object Sender { get; set; }
        public object Data { get; set; }
        public string Title { get; set; }
        public string MainMessage { get; set; }
        public string SubMessage { get; set; }
        public string YesBtn_Text { get; set; }
        public string NoBtn_Text { get; set; }
        public Dialog_Type MessageDialogType { get; set; }
        public bool ShowCheckOption { get; set; }
        public EM_Placement Placement { get; set; }
        public Rect Coord { get; set; }
        public bool IsStartTranslating { get; set; }
        public bool IsTranslation { get; set; }
    }
}
