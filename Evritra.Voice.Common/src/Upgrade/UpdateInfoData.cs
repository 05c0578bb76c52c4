namespace Evritra.Voice.MeetingAssistant.Upgrade
{
    /// <summary>
    /// One entry of the update feed, as both copies of UpgradeChecker read it: the app's
    /// (Upgrade/Updater.cs) and the updater's, TMAUpdate.exe (005).
    /// </summary>
    public class UpdateInfoData
    {
        public string Title { get; set; }
        public string Version { get; set; }
        public string DownloadURL { get; set; }
        public string InstallArguments { get; set; }
        public bool IsForce { get; set; }
        public string UpdateContents_zh { get; set; }
        public string NeedToKnow { get; set; }
        public string UpdateContents_en { get; set; }
        /// <summary>
        /// Version and DownloadURL are required. All other fields may be null.
        /// </summary>
        public bool IsValid()
        {
            if(string.IsNullOrEmpty(Version) || string.IsNullOrEmpty(DownloadURL))
            {
                return false;
            }
            return true;
        }
    }
}
