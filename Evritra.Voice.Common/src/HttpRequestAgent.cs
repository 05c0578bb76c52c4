using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using Evritra.Voice.Common.Http;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Requests to the speech (CUI) server: access tokens, the speech configuration, the field list,
    /// the speech websocket address and the payment page. The server address is the appSettings value
    /// "CuiBaseURL" of the program's config file; without it the production or PVT host is used.
    /// </summary>
    public static class HttpRequestAgent
    {
        private const string ClassName = nameof(HttpRequestAgent);
        private const string PRD_CUI_URL = "https://cuiapi.example/";
        private const string PVT_CUI_URL = "https://pvtcuiapi.example/";

        private static string _language = "zh-CN";

        public static string ServerType => ServerSetting.IsPVT() ? "pvt" : "prd";

        /// <summary>
        /// Thumbprints of the server certificates the program accepts.
        /// </summary>
        public static List<string> CertSymbols { get; set; } = new List<string>();

        /// <summary>
        /// The access token of the speech server, sent with every request as header tokenCUI.
        /// </summary>
        public static string CuiToken { get; set; }

        public static string CuiBaseURL
        {
            get
            {
                string url = ConfigurationManager.AppSettings["CuiBaseURL"];
                return string.IsNullOrEmpty(url) ? (ServerSetting.IsPVT() ? PVT_CUI_URL : PRD_CUI_URL) : url.TrimEnd('/') + "/";
            }
        }

        public static string CMSBaseURL => CuiBaseURL + "cms/";

        public static void SetLanguage(string language)
        {
            _language = language;
        }

        /// <summary>
        /// The websocket address of the speech service: the server address with ws/wss as scheme.
        /// </summary>
        public static string GetWSUrl(bool translate)
        {
            string url = CuiBaseURL;
            url = url.StartsWith("https://") ? "wss://" + url.Substring(8) : "ws://" + url.Substring(url.IndexOf("://") + 3);
            return url + "fusionservice/vsi/v1.0/" + (translate ? "translate" : "transcribe");
        }

        public static string GetAccessTokenAnonymous(out int expireTime, out int errCode)
        {
            return RequestToken("fusionservice/auth/v1.0/anonymous", new JObject(), out _, out expireTime, out errCode);
        }

        public static string GetAccessTokenLid(string realm, string lidToken, out string hexToken, out int expireTime, out int errCode)
        {
            return RequestToken("fusionservice/auth/v1.0/lid", new JObject { ["realm"] = realm, ["lidToken"] = lidToken }, out hexToken, out expireTime, out errCode);
        }

        /// <summary>
        /// The language, service and default-service lists, as JSON; null when the request fails.
        /// </summary>
        public static string GetVTTConfig()
        {
            return Get("fusionservice/vtt/v1.0/config");
        }

        /// <summary>
        /// The list of transcription fields {"data":[{"scene","name"}]}; null when the request fails.
        /// </summary>
        public static string GetTranslationField()
        {
            return Get("fusionservice/vtt/v1.0/field");
        }

        public static async Task<string> GetWebpagePaymentAddress()
        {
            string result = await new HttpUtil().GetAsync(CuiBaseURL + "fusionservice/payment/v1.0/webpage", null, Headers());
            return ParseJson(result)?["url"]?.ToString();
        }

        /// <summary>
        /// Posts the request and reads {"accessToken","hexToken","expireIn"}; errCode is 0 on success,
        /// else -1 and the token is null.
        /// </summary>
        private static string RequestToken(string path, JObject body, out string hexToken, out int expireTime, out int errCode)
        {
            hexToken = null;
            expireTime = 0;
            errCode = -1;
            string result = new HttpUtil().PostAsync(CuiBaseURL + path, body.ToString(), Headers()).Result;
            if (string.IsNullOrEmpty(result))
            {
                Logger.Instance.Warn(ClassName, "RequestToken", $"no token from {path}");
                return null;
            }
            JObject json = ParseJson(result);
            string token = json?["accessToken"]?.ToString();
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            hexToken = json["hexToken"]?.ToString();
            expireTime = json["expireIn"]?.ToObject<int>() ?? 0;
            errCode = 0;
            return token;
        }

        private static JObject ParseJson(string text)
        {
            try
            {
                return string.IsNullOrEmpty(text) ? null : JObject.Parse(text);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                Logger.Instance.Warn(ClassName, "ParseJson", ex.Message);
                return null;
            }
        }

        private static string Get(string path)
        {
            return new HttpUtil().GetAsync(CuiBaseURL + path, null, Headers()).Result;
        }

        private static Dictionary<string, string> Headers()
        {
            var headers = new Dictionary<string, string> { { "Accept-Language", _language } };
            if (!string.IsNullOrEmpty(CuiToken))
            {
                headers.Add("tokenCUI", CuiToken);
            }
            return headers;
        }
    }
}
