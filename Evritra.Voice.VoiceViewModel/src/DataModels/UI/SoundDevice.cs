namespace Evritra.Voice.DataModels.UI
{
    /// <summary>
    /// An audio endpoint as the device lists show it.
    /// </summary>
    public class SoundDevice
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public bool IsDefaultDevice { get; set; }
    }
}
