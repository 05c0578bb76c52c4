namespace Evritra.Voice.MeetingAssistant.Views.DeviceView.Data
{
    /// <summary>
    /// The CMS server's list of meeting-device types: help pages, firmware and SDK downloads.
    /// Read from JSON; the dll* fields may be missing or null, so they stay objects.
    /// </summary>
    public class CMSDeviceList
    {
        public Devicelist[] devicelist;

        public class Devicelist
        {
            public string deviceType;
            public string feedBackUrl;
            public string guideUrl;
            public string downLoadUrl;
            public string fileMD5;
            public long fileSize;
            public string version;
            public string versionMemo;
            public object dllDownLoadUrl;
            public object dllfileMD5;
            public long dllfileSize;
            public object dllversion;
        }
    }
}
