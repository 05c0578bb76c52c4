namespace Evritra.Voice.Common
{
    /// <summary>
    /// The signed-in Evritra ID account, filled by EvritraIDWebMgr and cleared on log-off.
    /// </summary>
    public class EvritraIDData
    {
        public string Realm { get; } = "YOUR_REALM_ID";
        public string Token { get; set; }
        public string NickName { get; set; }
        public string HeadImageUrl { get; set; }
        public string EvritraID { get; set; }
        public string UserName { get; set; }

        public void Reset()
        {
            Token = null;
            NickName = null;
            HeadImageUrl = null;
            EvritraID = null;
            UserName = null;
        }
    }
}
