namespace Native
{
    /// <summary>
    /// dbch_devicetype values of the device-change broadcast header.
    /// </summary>
    public enum DeviceType
    {
        DBT_DEVTYP_DEVICEINTERFACE = 0x00000005
    }
}
