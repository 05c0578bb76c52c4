using System.Linq;
using System.Windows.Controls;
using Evritra.Voice.MeetingAssistant.Controls;

namespace Evritra.Voice.MeetingAssistant.Views.DeviceView
{
    /// <summary>
    /// The meeting devices, one DeviceBlock each in DeviceBlockPanel. It holds the device block
    /// being worked on and the rename window, and applies the name the rename window confirms.
    /// </summary>
    public partial class DevicesView : UserControl
    {
        public static DeviceRenameWindow _deviceRenameWindow;

        public static BlockInfo OperatingBTDeviceBlockInfo = new BlockInfo();

        public DevicesView()
        {
            InitializeComponent();
            DeviceRenameWindow.ERenameButtonClicked -= OnRenameButtonClicked;
            DeviceRenameWindow.ERenameButtonClicked += OnRenameButtonClicked;
        }

        /// <summary>
        /// A name another device block already shows is a collision; otherwise the operated block
        /// takes the name and the rename window closes.
        /// </summary>
        private void OnRenameButtonClicked(TextBox tb, string input)
        {
            var utility = new Utility.Utility();
            if (DeviceBlockPanel.Children.OfType<DeviceBlock>().Any(block => block != OperatingBTDeviceBlockInfo.blockUI && block.DeviceNameTB.Text == input))
            {
                utility.SetDeviceRenameWindow(DeviceRenameStatus.NameCollision);
                return;
            }
            if (OperatingBTDeviceBlockInfo.blockUI is DeviceBlock operated)
            {
                operated.DeviceNameTB.Text = input;
            }
            utility.SetDeviceRenameWindow(DeviceRenameStatus.Collapse);
        }
    }
}
