/*
 * A user control with no logic of its own; its content comes entirely from the XAML that
 * InitializeComponent loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    public partial class LoadingImage : UserControl
    {
        public LoadingImage()
        {
            this.InitializeComponent();
        }
    }
}
