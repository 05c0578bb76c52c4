namespace Evritra.Voice.MeetingAssistant.Views.EvritraID
{
    /// <summary>
    /// LIDPRCWebData
    /// </summary>
    public class LIDPRCWebData
    {
        /// <summary>
        /// get set Token.
        /// </summary>
        public string Token { get; set; } = string.Empty;

        /// <summary>
        /// get/set HeadImageUrl.
        /// </summary>
        public string HeadImageUrl { get; set; }

        private string _userID = string.Empty;

        /// <summary>
        /// get/set UserID.
        /// </summary>
        public string UserID
        {
            get
            {
                return _userID;
            }

            // Setting the same value is a no-op.
            set
            {
                if (value == _userID)
                {
                    return;
                }

                _userID = value;
            }
        }

        /// <summary>
        /// get/set NickName.
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// get/set UserName.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// get/set UserGuid.
        /// </summary>
        public string UserGuid { get; set; }

        /// <summary>
        /// get/set DeviceID.
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// get/set Wust.
        /// </summary>
        public string Wust { get; set; }
    }
}
