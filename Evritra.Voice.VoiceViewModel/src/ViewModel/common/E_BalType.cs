namespace Evritra.Voice.VoiceViewModel.ViewModel.common
{
    /// <summary>
    /// Which balance is queried: device, account or daily.
    /// </summary>
    public enum E_BalType
    {
        DEVICE_BAL = 0,//device balance
        USER_BAL = 1,//account balance
        DAILY_BAL = 2 //daily balance
    }
}
