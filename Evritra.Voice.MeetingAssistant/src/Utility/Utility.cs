using Evritra.Voice.MeetingAssistant.Views.DeviceView;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model;

namespace Evritra.Voice.MeetingAssistant.Utility
{
    /// <summary>
    /// Asks the main window's dialog broker to open or close the device rename and about windows.
    /// </summary>
    public class Utility
    {
        public void SetDeviceRenameWindow(DeviceRenameStatus status)
        {
            ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs { ToView = ViewType.DeviceRenameDialog, Data = status });
        }

        public void SetAboutWindow(bool show)
        {
            ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs { ToView = ViewType.AboutDialog, Data = show });
        }
    }
}
