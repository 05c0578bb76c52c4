/*
 * Async helpers that send a GET, a JSON POST or a single-file multipart POST with HttpClient and
 * return the response body as a string, or null when sending fails. Each public async method
 * forwards to a private Base method. That method creates a fresh HttpClient, adds the caller's
 * headers as defaults and, where parameters are given, appends a query string to the URL. It then
 * requires a success status and reads the body; exceptions are logged and swallowed. Each instance
 * takes a number from a static counter to tag its log lines. DoCMSAgentRequest instead sends a
 * blocking GET through a fixed proxy and reports the outcome as a tuple.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Evritra.Voice.Common.Http
{
    public class HttpUtil
    {
        private static readonly  string TAG = "HttpUtil";
        private readonly uint mRequestID;
        private static uint mIndex = 0;

        /// <summary>
        /// Copies the shared static counter, then increments it. The first HttpUtil created logs as
        /// [0], the next as [1], and so on.
        /// </summary>
        public HttpUtil()
        {
            mRequestID = mIndex++;
        }

        public async Task<string> GetAsync(string urlStr
            , Dictionary<string, string> paramList
            , Dictionary<string, string> headerList)
        {
            return await BaseGetAsync(urlStr, paramList, headerList);
        }

        public async Task<string> PostAsync(string urlStr
            , string content
            , Dictionary<string, string> headerList)
        {
            return await BasePostAsync(urlStr, content, headerList);
        }

        public delegate void PostFileProgress(int percentage);

        public async Task<string> PostFileAsync(string urlStr
            , Dictionary<string, string> paramList
            , string postKey
            , string postFile
            , Dictionary<string, string> headerList)
        {
            return await BasePostFileAsync(urlStr, paramList, postKey, postFile, headerList);
        }

        private async Task<string> BasePostFileAsync(string urlStr
            , Dictionary<string, string> paramList
            , string postKey
            , string postFile
            , Dictionary<string, string> headerList)
        {
            string httpResStr = null;
            using (HttpClient httpClient = new HttpClient())
            {
                // The URI is built outside the try block. A malformed URL therefore throws
                // UriFormatException to the caller instead of returning null.
                Uri requestUri = new Uri(BuildParam(urlStr, paramList));
                try
                {
                    BuildHeaders(httpClient, headerList);
                    LogOutput("PostFileAsync requestUri:" + requestUri);
                    LogOutput("PostFileAsync postFile:" + postFile);

                    // The file is opened as a stream and sent as one part keyed by postKey, with
                    // the file name stripped of its directory as filename. A missing file throws
                    // FileNotFoundException, which is caught below and gives null.
                    MultipartFormDataContent formDataContent = new MultipartFormDataContent()
                    {
                        { new StreamContent(new System.IO.FileStream(postFile, System.IO.FileMode.Open)), postKey, System.IO.Path.GetFileName(postFile) }
                    };

                    var httpResponse = await httpClient.PostAsync(requestUri, formDataContent);
                    // Turns any non-2xx status into HttpRequestException, so the caller gets null
                    // rather than the error body.
                    httpResponse.EnsureSuccessStatusCode();

                    httpResStr = await httpResponse.Content.ReadAsStringAsync();
                    LogOutput("PostFileAsync Response:" + httpResStr);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(TAG, "BasePostFileAsync", "Http request failed for {0}", ex.Message);
                }
            }
            

            return httpResStr;
        }

        private async Task<string> BasePostAsync(string urlStr
            , string content
            , Dictionary<string, string> headerList)
        {
            string httpResStr = null;
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    BuildHeaders(httpClient, headerList);
                    LogOutput("PostAsync url:" + urlStr);
                    LogOutput("PostAsync content:" + content);

                    // The body is always sent as UTF-8 with media type application/json. A null
                    // content makes StringContent throw, which is caught and gives null.
                    var httpResponse = await httpClient.PostAsync(urlStr, new StringContent(content, Encoding.UTF8, "application/json"));
                    httpResponse.EnsureSuccessStatusCode();

                    httpResStr = await httpResponse.Content.ReadAsStringAsync();
                    LogOutput("PostAsync Response:" + httpResStr);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(TAG, "BasePostAsync", "Http request failed for {0}", ex.Message);
                }
            }
            

            return httpResStr;
        }


        private async Task<string> BaseGetAsync(string urlStr
            , Dictionary<string, string> paramList
            , Dictionary<string, string> headerList)
        {
            string httpResStr = null;
            using (HttpClient httpClient = new HttpClient())
            {
                Uri requestUri = new Uri(BuildParam(urlStr, paramList));
                try
                {
                    BuildHeaders(httpClient, headerList);
                    LogOutput("GetAsync requestUri:" + requestUri);

                    var httpResponse = await httpClient.GetAsync(requestUri);
                    httpResponse.EnsureSuccessStatusCode();

                    httpResStr = await httpResponse.Content.ReadAsStringAsync();
                    LogOutput("GetAsync Response:" + httpResStr);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(TAG, "BaseGetAsync", "Http request failed for {0}", ex.Message);
                }
            }

            return httpResStr;
        }

        /// <summary>
        /// Headers go on DefaultRequestHeaders, which affects only this call because each call owns
        /// its HttpClient. Content headers such as Content-Type are rejected by Add with
        /// InvalidOperationException, so the request ends with null.
        /// </summary>
        private void BuildHeaders(HttpClient httpClient, Dictionary<string,string> headerList)
        {
            if (headerList != null && headerList.Count > 0)
            {
                foreach (var pair in headerList)
                {
                    httpClient.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Always adds '?' and then each pair as key=value followed by '&amp;'. The final TrimEnd
        /// removes the trailing '&amp;'. For example, "api" with {a:"1", b:"x"} becomes
        /// "api?a=1&amp;b=x". Keys and values are inserted as given, so callers must pass them
        /// already encoded. A null or empty dictionary returns urlStr unchanged.
        /// </summary>
        private string BuildParam(string urlStr, Dictionary<string, string> paramList)
        {
            if (paramList != null && paramList.Count > 0)
            {
                urlStr += "?";
                foreach (var pair in paramList)
                {

                    urlStr += $"{pair.Key}={pair.Value}&";
                }

                urlStr = urlStr.TrimEnd('&');
            }

            return urlStr;
        }


        private void LogOutput(string msg)
        {
            // Prefixes each message with this instance's number in brackets, as in "[3]GetAsync
            // requestUri:…". This lets lines from overlapping requests be told apart.
            Logger.Instance.Info(TAG, "LogOutput", $"[{mRequestID}]" + msg);

        }

        /// <summary>
        /// Sends a RestSharp GET to a fixed logoff endpoint, passing six values read from
        /// headerList as parameters. It returns "OK" on success, otherwise the Code field of the
        /// JSON error body. A missing key or a body that is not JSON throws; the exception is
        /// logged and null is returned.
        /// </summary>
        private async Task<string> BaseCancellationAsync(Dictionary<string, string> headerList)
        {
            Logger.Instance.Info("HttpUtil", "BaseCancellationAsync", "Begin");
            string respString = null;
            try
            {
                var client = new RestClient("https://passport.example/user/userLogoff");
                var request = new RestRequest("https://passport.example/user/userLogoff", Method.Get);
                request.AddHeader("Content-Type", "application/json;charset=UTF-8");
                request.AddParameter("username", headerList["username"]);
                request.AddParameter("userid", headerList["userid"]);
                request.AddParameter("lpsust", headerList["lpsust"]);
                request.AddParameter("realm", headerList["realm"]);
                request.AddParameter("sign", headerList["sign"]);
                request.AddParameter("token", headerList["token"]);
                var response = await client.ExecuteAsync(request);
                if (response != null)
                {
                    if (response.IsSuccessful)
                    {
                        respString = "OK";
                    }
                    else
                    {
                        JObject jObject = JObject.Parse(response.Content);
                        if (jObject != null)
                        {
                            // Value<string> gives null when the body has no Code property.
                            respString = jObject.Value<string>("Code");
                        }
                    }
                }
                Logger.Instance.Info("HttpUtil", "BaseCancellationAsync", respString);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("HttpUtil", "BaseCancellationAsync", ex.Message);
            }
            Logger.Instance.Info("HttpUtil", "BaseCancellationAsync", "End");
            return respString;
        }

        /// <summary>
        /// Picks one of two proxy endpoints depending on whether parameters is empty. It then
        /// appends targetUrl, and "&amp;parameters=" plus parameters when parameters is present,
        /// without encoding them. It returns (true, body) only for status 200; an empty targetUrl,
        /// any other status or any failure gives (false, null).
        /// </summary>
        public (bool, string) DoCMSAgentRequest(string targetUrl, string parameters)
        {
            string cUIProxy = "";
            string resultProxy = "";
            if (string.IsNullOrEmpty(parameters))
            {
                cUIProxy = "https://proxy.example/audioproxy/postJson?targetURL=";
            }
            else
            {
                cUIProxy = "https://proxy.example/audioproxy/v2/get?targetURL=";
            }
            try
            {
                Logger.Instance.Info(TAG, "DoCUIAgentRequest", "Encode TargetURL=" + targetUrl);
                if (string.IsNullOrEmpty(targetUrl))
                {
                    Logger.Instance.Info(TAG, "DoCUIAgentRequest", "Failed, as targetURL is null or empty.");
                    return (false, null);
                }
                else
                {
                    if (string.IsNullOrEmpty(parameters))
                    {
                        resultProxy = cUIProxy + targetUrl;
                    }
                    else
                    {
                        resultProxy = cUIProxy + targetUrl + "&parameters=" + parameters;
                    }
                }
                HttpWebRequest httpWebRequest = WebRequest.Create(resultProxy) as HttpWebRequest;
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "application/json;charset=UTF-8";
                // The synchronous GetResponse blocks the caller. Non-2xx replies throw
                // WebException into the catch, so the OK check below only separates 200 from other
                // success codes such as 204.
                HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                Logger.Instance.Info(TAG, "DoCUIAgentRequest", $"HttpStatusCode='{httpWebResponse.StatusCode}'.");
                if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    string strResult = "";
                    using (Stream stream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding("utf-8")))
                        {
                            strResult = streamReader.ReadToEnd();
                            httpWebResponse.Close();
                            streamReader.Close();
                            stream.Close();
                        }
                    }
                    Logger.Instance.Info(TAG, "DoCUIAgentRequest", "Response='" + strResult + "'.");
                    return (true, strResult);
                }
            }
            catch (Exception ex)
            {
                // Closing an error reply, if there is one, releases its connection.
                Logger.Instance.Error(TAG, "DoCUIAgentRequest", "Exception=" + ex.Message);
                (ex as WebException)?.Response?.Close();
            }
            return (false, null);
        }

    }
    
}
