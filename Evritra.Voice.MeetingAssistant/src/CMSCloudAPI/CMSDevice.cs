using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evritra.Voice.Common.Http;
using Evritra.Voice.MeetingAssistant.Views.DeviceView.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.Common.CMSCloudAPI
{
    /// <summary>
    /// The CMS server (HttpRequestAgent.CMSBaseURL, signed in with the CUI token): the device list
    /// with the account's cloud-store switch, and setting that switch.
    /// </summary>
    public class CMSDevice
    {
        private const string ClassName = nameof(CMSDevice);

        public static CMSDevice Instance { get; } = new CMSDevice();

        /// <summary>
        /// {"devicelist":[…],"cloudStore":bool} → (device list, cloud-store switch); null when the
        /// server cannot be asked or answers nothing readable.
        /// </summary>
        public async Task<Tuple<CMSDeviceList, bool>> GetDeviceListAsync()
        {
            try
            {
                string result = await new HttpUtil().GetAsync(HttpRequestAgent.CMSBaseURL + "devicelist", null, Headers());
                if (string.IsNullOrEmpty(result))
                {
                    return null;
                }
                JObject json = JObject.Parse(result);
                return Tuple.Create(json.ToObject<CMSDeviceList>(), json["cloudStore"]?.ToObject<bool>() ?? false);
            }
            catch (Exception ex) when (ex is JsonException || ex is AggregateException)
            {
                Logger.Instance.Error(ClassName, "GetDeviceListAsync", "Failed for {0}", ex.Message);
                return null;
            }
        }

        public async Task SetCloudStoreAsync(bool save)
        {
            string result = await new HttpUtil().PostAsync(HttpRequestAgent.CMSBaseURL + "cloudstore", new JObject { ["cloudStore"] = save }.ToString(), Headers());
            Logger.Instance.Info(ClassName, "SetCloudStoreAsync", "{0} answered {1}", save, result);
        }

        private static Dictionary<string, string> Headers()
        {
            return new Dictionary<string, string> { { "tokenCUI", HttpRequestAgent.CuiToken ?? string.Empty } };
        }
    }
}
