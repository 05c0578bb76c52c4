using System.Windows;
using Evritra.Voice.VoiceViewModel;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// the info for showing message dialog
    /// </summary>
    public class MessageDialogInfo
    {
        /// <summary>
        /// Title for the custom message dialog
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// main message for the custom message dialog
        /// </summary>
        public string MainMessage { get; set; }
        /// <summary>
        /// type for the custom message dialog type
        /// </summary>
        public Dialog_Type MessageDialogType { get; set; }
        /// <summary>
        /// subtopic for the custom message dialog
        /// </summary>
        public string Subtopic { get; set; }
        /// <summary>
        /// Description for the custom message dialog
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// whether show dont remind me for the confirmation Virtual Assistant
        /// </summary>
        public bool ShowAnyMoreCheck { get; set; }
        /// <summary>
        /// indictae which view request for the confirmation dialog message
        /// </summary>
        public ViewType OwnerView { get; set; }
        /// <summary>
        /// indictae addition information
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// Custom Text for yes ButtonPanel
        /// </summary>
        public string YesBtn_Text { get; set; }
        /// <summary>
        /// Custom Text for No ButtonPanel
        /// </summary>
        public string NoBtn_Text { get; set; }
        /// <summary>
        /// the placement of the dialog's location
        /// </summary>
        public Placement Placement { get; set; }
        /// <summary>
        /// rect coordination 
        /// </summary>
        public Rect CoordRect { get; set; }
        /// <summary>
        /// dialog need blue background
        /// </summary>
        public bool IsBlueBG { get; set; }
        /// <summary>
        /// do not wait when show dialog box
        /// </summary>
        public bool NoWait { get; set; }
    }
}
