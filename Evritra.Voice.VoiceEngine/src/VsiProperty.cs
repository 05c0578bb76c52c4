using System.Collections.Generic;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceEngine
{
    /// <summary>
    /// The account, the access token and the speech configuration fetched with it.
    /// </summary>
    public class VsiProperty
    {
        public string EvritraID { get; set; }
        public string AuthToken { get; set; }
        public LanguagesConfigData VoiceToTextConfig { get; set; }
        public List<KeyValuePair<string, string>> TranscribeField { get; set; }
    }

    public class VoiceServiceProperty
    {
        public VsiProperty vsiProperty { get; set; }
    }
}
