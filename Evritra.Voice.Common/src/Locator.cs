/*
 * Finds the machine's province, city and district from its IP address through the map service's IP
 * location API, and caches the first success for the process lifetime. Every request is signed.
 * Each key pair in AKSNMap is tried in turn, with an MD5 hex digest of the URL-encoded path, query
 * and secret key as the signature. The first reply with status 0 is stored and passed to the
 * callback. If every key fails, the callback gets a default LocationInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.Common
{
    public class Locator
    {
        private static object _lock = new object();
        private static Locator _instance = null;
        public static Locator Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new Locator();
                        }
                    }
                }
                return _instance;
            }
        }

        private ManualResetEvent allDone = new ManualResetEvent(false);
        /// <summary>
        /// Each entry is an access key and its matching secret key. The entries are tried one after
        /// another until one returns a location.
        /// </summary>
        private Dictionary<string, string> AKSNMap = new Dictionary<string, string>{
            {"YOUR_MAP_API_AK","YOUR_MAP_API_SK"},
        }; 
        /// <summary>
        /// Nullable so that "not looked up yet" differs from a default result. Only a successful
        /// lookup fills it, so after a failure the next call tries again.
        /// </summary>
        private LocationInfo? _location = null;
        private Locator() { }
        private const string GetLocationURL = @"https://api.map.baidu.com/location/ip";

        /// <summary>
        /// With a cached value, the callback runs synchronously on the calling thread; otherwise it
        /// runs later on a worker task. Calls made before the first lookup finishes each start
        /// their own lookup.
        /// </summary>
        public void GetCurrentLocation(Action<LocationInfo> callback)
        {
            if (!_location.HasValue)
            {
                GetLocation(callback);
            }
            else
            {
                callback?.Invoke(_location.HasValue ? _location.Value : default(LocationInfo));
            }
        }

        private void GetLocation(Action<LocationInfo> callback)
        {
            Logger.Instance.Info("Locator", "GetLocation", "GetLocation begin.");
            Task task = new Task(() =>
            {
                foreach (KeyValuePair<string, string> kvp in AKSNMap)
                {
                    try
                    {
                        var param = new Dictionary<string, string>();
                        param.Add("ak", kvp.Key);
                        string result = "";
                        JObject obj = null;
                        // The signature covers only the path and the ak parameter; sn is then
                        // added after ak in the request URL.
                        string sn = CaculateAKSN(kvp.Key, kvp.Value, @"/location/ip", param);
                        var request = WebRequest.Create("https://api.map.baidu.com/location/ip" + "?ak=" + kvp.Key + "&sn=" + sn);
                        request.Method = "GET";
                        // 10-second limit per key. A timeout throws, is logged by the catch below,
                        // and the loop moves on to the next key.
                        request.Timeout = 10000;
                        using (WebResponse wr = request.GetResponse())
                        {
                            using (StreamReader sr = new StreamReader(wr.GetResponseStream(), Encoding.Default))
                            {
                                result = sr.ReadToEnd();
                                sr.Close();
                            }
                            obj = JObject.Parse(result);
                            wr.Close();
                        }

                        // A non-zero status moves on to the next key without logging. A missing
                        // status, content or address_detail node throws and is logged as that
                        // key's failure.
                        if (obj != null && ((int)obj["status"]) == 0)
                        {
                            var province = ((obj["content"])["address_detail"])["province"];
                            var city = (obj["content"])["address_detail"]["city"];
                            var area = (obj["content"])["address_detail"]["district"];

                            LocationInfo location = new LocationInfo();
                            location.Province = province.ToString();
                            location.City = city.ToString();
                            location.Area = area.ToString();
                            _location = location;
                            Logger.Instance.Info("Locator", "GetLocation", "Province is {0} City is {1}, area is {2}.", location.Province, location.City, location.Area);
                            if (callback != null)
                            {
                                callback.Invoke(location);
                            }
                            // Returning here skips the failure callback after the loop.
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Error("Locator", "GetLocation", "GetLocation with {0} failed for {1}.", kvp.Key, e.Message);
                    }
                }

                if (callback != null)
                {
                    callback.Invoke(default(LocationInfo));
                }
            });

            task.Start();
        }

        /// <summary>
        /// Builds key=value pairs, adds the path and '?' in front, appends the secret key,
        /// URL-encodes the whole string once more, then hashes it. For path /p, ak A and sk S,
        /// "/p?ak=AS" encodes to "%2fp%3fak%3dAS". Its escapes are upper-cased to "%2Fp%3Fak%3DAS",
        /// and the MD5 of that string is returned.
        /// </summary>
        public string CaculateAKSN(string ak, string sk, string url, IDictionary<string, string> querystring_arrays)
        {
            string queryString = HttpBuildQuery(querystring_arrays);
            string md5Str = UrlEncodeBaidu(url + "?" + queryString + sk);
            return MD5(md5Str);
        }

        /// <summary>
        /// HttpUtility.UrlEncode writes lowercase hex escapes. This pass finds each '%' (byte 37)
        /// and upper-cases the two digits after it by subtracting 32 from any lowercase letter, so
        /// "%2f" becomes "%2F". The encoded text is all ASCII, so converting through ASCII bytes
        /// keeps it intact.
        /// </summary>
        private string UrlEncodeBaidu(string str)
        {
            str = HttpUtility.UrlEncode(str);
            Byte[] bytes = ASCIIEncoding.ASCII.GetBytes(str);
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] == 37)
                {
                    if (bytes[i + 1] >= 97)
                        bytes[i + 1] -= 32;
                    if (bytes[i + 2] >= 97)
                        bytes[i + 2] -= 32;
                    i += 2;
                }
            }
            return ASCIIEncoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Joins the entries as key=value separated by '&amp;', then drops the final '&amp;'. At
        /// least one entry is required: with none, the Remove call throws.
        /// </summary>
        private string HttpBuildQuery(IDictionary<string, string> querystring_arrays)
        {
            StringBuilder queryString = new StringBuilder();
            foreach (var item in querystring_arrays)
            {
                queryString.Append(UrlEncodeBaidu(item.Key));
                queryString.Append("=");
                queryString.Append(UrlEncodeBaidu(item.Value));
                queryString.Append("&");
            }
            queryString.Remove(queryString.Length - 1, 1);
            return queryString.ToString();
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters.
        /// </summary>
        private string MD5(string queryString)
        {
            Byte[] data = Encoding.UTF8.GetBytes(queryString);
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] computeHash = md5.ComputeHash(data);

                var str = BitConverter.ToString(computeHash).Replace("-", "");
                md5.Dispose();
                return str.ToLower();
            }
            catch
            {
                throw;
            }
        }
    }
}
