namespace Evritra.Voice.VoiceEngine
{
    /// <summary>
    /// Where the speech server sign-in stands: no pass yet, signed in, anonymous or failed, or
    /// a pass running.
    /// </summary>
    public enum LogonState
    {
        Unknow,
        Logon,
        Logout,
        Logging,
    }
}
