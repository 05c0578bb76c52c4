/*
 * Plain field holder for a device's name, type, MAC address and serial number.
 */
namespace Evritra.Voice.MeetingAssistant.Utility
{
    class BTDeviceBasicInfo
    {
        public string deviceName;
        public string deviceType;
        public string macAddr;
        public string serialNumber;
    }
}
