/*
 * Groups one device block's UI element with its CMSDeviceList, deviceType and macAddr values as
 * plain public fields.
 */
using Evritra.Voice.MeetingAssistant.Views.DeviceView.Data;
using System.Windows;

namespace Evritra.Voice.MeetingAssistant.Views.DeviceView
{
    public class BlockInfo
    {
        public UIElement blockUI;
        public CMSDeviceList cmsDeviceList;
        public string deviceType;
        public string macAddr;
    }
}
