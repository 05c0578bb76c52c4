/*
 * Lazily created singleton that sends a GET, POST or PUT with HttpWebRequest and returns the raw
 * WebResponse. It also has helpers that read a response body into a string and then close the
 * response. StartWebRequest sets the method, copies the headers and writes an optional UTF-8 body
 * under a content type picked from the ContentType enum. It logs a failed response and returns
 * null. The GetWebResponseStr overloads return an empty string when reading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Evritra.Voice.Common.Http
{
    public class HttpUtility
    {
        private const string ClassName = "HttpUtility";
        private static HttpUtility _instance;
        private static object _lock = new object();

        public static HttpUtility Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists.
                // The inner test stops two threads that both saw null from each creating an
                // instance.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new HttpUtility();
                        }
                    }
                }
                return _instance;
            }
        }

        private HttpUtility() {}

        /// <summary>
        /// HttpWebRequest请求方式
        /// </summary>
        public enum HttpRequestMethod
        {
            GET,
            POST,
            PUT
        }

        /// <summary>
        /// HttpWebRequest请求的ContentType
        /// </summary>
        public enum ContentType
        {
            None,
            FormData,
            Urlencoded,
            Raw,
            Binary,
            GraphQL
        }

        /// <summary>
        /// 发起http get/post/put请求
        /// </summary>
        /// <param name="url">这里判断url是否合法，如果不合法会抛出异常，详情查看MSDN</param>
        /// <param name="method">请求方式 echttpRequestMethod</param>
        /// <param name="headers">消息头</param>
        /// <param name="body">请求消息体</param>
        /// <param name="contentType">请求的ContentType echttpContentType</param>
        /// <returns></returns>
        public async Task<WebResponse> StartWebRequest(string url, HttpRequestMethod method, Dictionary<string, string> headers, string body, ContentType contentType)
        {
            HttpWebRequest request = HttpWebRequest.CreateHttp(url);
            // Only the three enum values set Method. Any other value leaves HttpWebRequest's
            // default, GET.
            switch (method)
            {
                case HttpRequestMethod.GET:
                    request.Method = "GET";
                    break;
                case HttpRequestMethod.POST:
                    request.Method = "POST";
                    break;
                case HttpRequestMethod.PUT:
                    request.Method = "PUT";
                    break;
            }
            if (headers != null)
            {
                foreach (var key in headers.Keys)
                {
                    request.Headers[key] = headers[key];
                }
            }
            // A null or empty body skips both the content type and the write, so contentType has
            // no effect on bodyless requests.
            if (!string.IsNullOrEmpty(body))
            {
                string medataBody = body;
                var bodyData = new UTF8Encoding().GetBytes(medataBody);
                // Maps each enum value to a fixed header string. Values outside the enum fall back
                // to the urlencoded type.
                switch (contentType)
                {
                    case ContentType.None:
                        request.ContentType = "application/none";
                        break;
                    case ContentType.FormData:
                        request.ContentType = "application/form-data";
                        break;
                    case ContentType.Urlencoded:
                        request.ContentType = "application/x-www-form-urlencoded";
                        break;
                    case ContentType.Raw:
                        request.ContentType = "application/raw";
                        break;
                    case ContentType.Binary:
                        request.ContentType = "application/binary";
                        break;
                    case ContentType.GraphQL:
                        request.ContentType = "application/GraphQL";
                        break;
                    default:
                        request.ContentType = "application/x-www-form-urlencoded";
                        break;
                }
                // ContentLength counts encoded bytes, not characters. A body of "é" is one
                // character but 2 bytes.
                request.ContentLength = bodyData.Length;
                // The stream is obtained and written synchronously, outside the try block. A
                // connection failure here throws to the caller instead of returning null.
                var requestStream = request.GetRequestStream();
                requestStream.Write(bodyData, 0, bodyData.Length);
                requestStream.Close();
            }
            
            try
            {
                // Non-2xx replies throw WebException, so callers get null both for them and for
                // network failures. Any error reply is closed to free its connection.
                return await request.GetResponseAsync();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "StartWebRequest", "Exception: {0}", e.StackTrace);
                (e as WebException)?.Response?.Close();
                return null;
            }
        }

        /// <summary>
        /// 读取WebResponse
        /// </summary>
        /// <param name="asynchronousResult"></param>
        /// <returns></returns>
        public string GetWebResponseStr(IAsyncResult asynchronousResult)
        {
            // For callers that used BeginGetResponse with the request as the async state. Any
            // other state makes request null; the resulting exception is logged and an empty
            // string is returned.
            try
            {
                HttpWebRequest request = asynchronousResult.AsyncState as HttpWebRequest;
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                return _GetWebResponseStr(response);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "GetWebResponseStr", "Exception: {0}", e.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// 读取WebResponse
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public string GetWebResponseStr(WebResponse response)
        {
            String res = "";
            try
            {
                // A null response passes the cast, then fails inside _GetWebResponseStr, which
                // returns an empty string. A non-HTTP response fails the cast, is logged, and also
                // gives an empty string.
                HttpWebResponse httpResponse = (HttpWebResponse)response;
                res = _GetWebResponseStr(httpResponse);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "GetWebResponseStr", "Exception: {0}", e.StackTrace);
            }
            return res;
        }

        #region private function
        /// <summary>
        /// Reads the whole body with StreamReader's default UTF-8 decoding. It then closes the
        /// stream, the reader and the response, so the body cannot be read a second time.
        /// </summary>
        private string _GetWebResponseStr(HttpWebResponse response)
        {
            string respstr = "";
            try
            {
                Stream responseStream = response.GetResponseStream();
                StreamReader strRead = new StreamReader(responseStream);
                respstr = strRead.ReadToEnd();
                responseStream.Close();
                strRead.Close();
                response.Close();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "_GetWebResponseStr", "Exception: {0}", e.StackTrace);
            }
            return respstr;
        }

        #endregion
    }
}
