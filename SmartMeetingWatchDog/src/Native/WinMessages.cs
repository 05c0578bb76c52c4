namespace Native
{
    /// <summary>
    /// Window message numbers the watchdog sends or handles.
    /// </summary>
    public enum WinMessages
    {
        WM_COPYDATA = 0x004A,
        WM_DEVICECHANGE = 0x0219
    }
}
