/*
 * Wraps one HttpWebRequest, created from a URL in the constructor, and sends it as a GET, PUT or
 * DELETE, as a POST with a UTF-8 string body, or as a multipart file upload. Every send method
 * first sets the method, the cache header and the content type on the shared request. It then
 * awaits the response and passes it to the RequestCallBack overload for responses. An exception
 * goes instead to the overload for exceptions, which still reads the status and body when a
 * WebException carries a server reply. Callers get an HttpResult rather than an exception, and an
 * HttpWebRequest can be sent only once, so one instance serves one call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Evritra.Voice.Common.Http
{
    /// <summary>
    /// Outcome of one request. Error is set only on the exception path. StatusCode, Headers and
    /// Result are filled whenever a reply could be read, including error replies that arrive inside
    /// a WebException.
    /// </summary>
    public class HttpResult
    {
        public Exception Error { set; get; }

        public String Result { set; get; }

        public WebHeaderCollection Headers { set; get; }

        public HttpStatusCode StatusCode { set; get; }

        /// <summary>
        /// True exactly when Error is set. HttpWebRequest raises WebException for 4xx and 5xx
        /// replies, so those count as errors even though StatusCode and Result may also be filled.
        /// </summary>
        public bool IsHasError
        {
            get { return Error != null; }
        }
    }

    /// <summary>
    /// 基于httprequest和lpurl的http基础类
    /// </summary>
    public class HttpRequest
    {
        private const string ClassName = "HttpRequest";
        /// <summary>
        /// The single request that every send method configures and sends. The HttpWebRequest
        /// property exposes it so callers can set more options, such as ContentType for a string
        /// POST, before sending.
        /// </summary>
        private HttpWebRequest _httpWebRequest;

        public HttpWebRequest HttpWebRequest
        {
            get
            {
                return _httpWebRequest;
            }
        }

        /// <summary>
        /// 基于httprequest和lpurl的http基础类
        /// </summary>
        /// <param name="url"></param>
        public HttpRequest(string url)
        {
            _httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            // Sets a 15-second default (15 * 1000 ms). UploadFilesRequestAsync raises it to 60000
            // ms.
            _httpWebRequest.Timeout = 15 * 1000;
        }

        /// <summary>
        /// 基于httprequest和lpurl的http基础类
        /// </summary>
        /// <param name="url"></param>
        /// <param name="headers"></param>
        public HttpRequest(string url, IDictionary<string, string> headers) 
            : this(url)
        {
            // A null dictionary is skipped. Assigning through the indexer replaces any earlier
            // value for the same name. Restricted headers such as Content-Type throw
            // ArgumentException here, so the constructor itself throws.
            if (headers != null)
            {
                foreach (var key in headers.Keys)
                {
                    _httpWebRequest.Headers[key] = headers[key];
                } 
            }
        }

        /// <summary>
        /// httpget请求这里判断url是否合法，如果不合法会抛出异常，详情查看MSDN
        /// </summary>
        /// <returns></returns>
        public async Task<HttpResult> GetRequestAsync()
        {
            // GET sends no body, so the content type is cleared. PUT and DELETE below repeat the
            // same three setup steps with their own verb.
            _httpWebRequest.ContentType = string.Empty;
            _httpWebRequest.Method = "GET";
            _httpWebRequest.Headers[HttpRequestHeader.CacheControl] = "no-chahe";
            try
            {
                Logger.Instance.Info("HttpRequest.cs", "GetRequestAsync", "Get request start");
                HttpWebResponse response = await _httpWebRequest.GetResponseAsync() as HttpWebResponse;
                return RequestCallBack(response);
            }
            catch (Exception ex)
            {
                // Every failure, including an HTTP error status, ends here and is converted into a
                // result instead of being rethrown.
                Logger.Instance.Info("HttpRequest.cs", "GetRequestAsync", "Http request failed for {0}", ex.Message);
                return RequestCallBack(ex);
            }
        }

        /// <summary>
        /// HttpPut请求这里判断url是否合法，如果不合法会抛出异常，详情查看MSDN
        /// </summary>
        /// <returns></returns>
        public async Task<HttpResult> PutRequestAsync()
        {
            // No body is written, so the server receives a PUT with empty content.
            _httpWebRequest.ContentType = string.Empty;
            _httpWebRequest.Method = "PUT";
            _httpWebRequest.Headers[HttpRequestHeader.CacheControl] = "no-chahe";
            try
            {
                Logger.Instance.Info("HttpRequest.cs", "PutRequestAsync", "Put request start");
                HttpWebResponse response = await _httpWebRequest.GetResponseAsync() as HttpWebResponse;
                return RequestCallBack(response);
            }
            catch (Exception ex)
            {
                Logger.Instance.Info("HttpRequest.cs", "PutRequestAsync", "Http request failed for {0}", ex.Message);
                return RequestCallBack(ex);
            }
        }

        /// <summary>
        /// HttpDelete请求这里判断url是否合法，如果不合法会抛出异常，详情查看MSDN
        /// </summary>
        /// <returns></returns>
        public async Task<HttpResult> DeleteRequestAsync()
        {
            _httpWebRequest.ContentType = string.Empty;
            _httpWebRequest.Method = "DELETE";
            _httpWebRequest.Headers[HttpRequestHeader.CacheControl] = "no-chahe";
            try
            {
                Logger.Instance.Info("HttpRequest.cs", "DeleteRequestAsync", "Delete request start");
                HttpWebResponse response = await _httpWebRequest.GetResponseAsync() as HttpWebResponse;
                return RequestCallBack(response);
            }
            catch (Exception ex)
            {
                Logger.Instance.Info("HttpRequest.cs", "DeleteRequestAsync", "Http request failed for {0}", ex.Message);
                return RequestCallBack(ex);
            }
        }

        /// <summary>
        /// httppost请求这里判断url是否合法，如果不合法会抛出异常，详情查看MSDN
        /// </summary>
        /// <param name="data">请求参数</param>
        /// <returns></returns>
        public async Task<HttpResult> PostSrtingRequestAsync(string data)
        {
            _httpWebRequest.Method = "POST";
            _httpWebRequest.Headers[HttpRequestHeader.CacheControl] = "no-chahe";
            try
            {
                // A null, empty or whitespace-only string skips the write, so the POST goes out
                // with no body. The content type is whatever the caller set beforehand.
                if (!string.IsNullOrWhiteSpace(data))
                {
                    // Disposing the stream before GetResponseAsync completes the body. Only then
                    // is the response requested.
                    using(Stream stream = await _httpWebRequest.GetRequestStreamAsync())
                    {
                        byte[] requestBytes = Encoding.UTF8.GetBytes(data);
                        stream.Write(requestBytes, 0, requestBytes.Length);
                    }
                }
                Logger.Instance.Info("HttpRequest.cs", "PostSrtingRequestAsync", "Post request start");
                HttpWebResponse response = await _httpWebRequest.GetResponseAsync() as HttpWebResponse;
                return RequestCallBack(response);
            }
            catch (Exception ex)
            {
                Logger.Instance.Info("HttpRequest.cs", "PostSrtingRequestAsync", "Http request failed for {0}", ex.Message);
                return RequestCallBack(ex);
            }
        }

        /// <summary>
        /// httppost上传文件这里判断url是否合法，如果不合法会抛出异常，详情查看MSDN
        /// </summary>
        /// <param name="fileByte"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public async Task<HttpResult> UploadFileRequestAsync(byte[] fileByte, string fileName)
        {
            // Wraps the file in one-element lists, so the upload has a single part named after
            // fileName.
            return await UploadFilesRequestAsync(new List<byte[]> { fileByte }, new List<string> { fileName });
        }

        /// <summary>
        /// httppost上传文件这里判断url是否合法，如果不合法会抛出异常，详情查看MSDN
        /// </summary>
        /// <param name="fileBytes"></param>
        /// <param name="fileNames"></param>
        /// <returns></returns>
        public async Task<HttpResult> UploadFilesRequestAsync(List<byte[]> fileBytes, List<string> fileNames)
        {
            // Overrides the constructor's settings for uploads: a 60000 ms timeout and an Accept
            // header for JSON.
            _httpWebRequest.Method = "POST";
            _httpWebRequest.AllowAutoRedirect = true;
            _httpWebRequest.Headers[HttpRequestHeader.CacheControl] = "no-cache";
            _httpWebRequest.Timeout = 60000;
            _httpWebRequest.Accept = "application/json";
            _httpWebRequest.KeepAlive = true;
            // The boundary is a dash prefix plus the current tick count in hex; ticks of 255 would
            // give the suffix FF. Ticks advance every 100 ns, so uploads made at different times
            // get different boundaries.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("X"); //分隔符  
            // Each part opens with CRLF, two dashes and the boundary. The closing marker adds two
            // trailing dashes after the boundary.
            byte[] bytesBoundary = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] bytesBoundaryEnd = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            _httpWebRequest.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundary;
            try
            {
                // This uses the synchronous GetRequestStream, so the calling thread blocks until
                // the connection is ready.
                using (Stream smWrite = _httpWebRequest.GetRequestStream())
                {
                    // fileBytes sets the number of parts. fileNames may be null or shorter than
                    // fileBytes.
                    for (int i = 0; i < fileBytes.Count; i++)
                    {
                        // A part without a name falls back to the current time as text. With two
                        // files and one name, part 0 uses fileNames[0] and part 1 uses a time
                        // string.
                        string fileKeyName = (fileNames?.Count > i) ? fileNames[i] : DateTime.Now.ToLongTimeString();
                        // Each part header uses the same value for name and filename and carries
                        // no per-part Content-Type. A blank line separates it from the raw bytes.
                        string disposition =
                            "Content-Disposition:form-data;" +
                            "name =\"" + fileKeyName + "\";" +
                            "filename=\"" + fileKeyName + "\"" +
                            "\r\n\r\n";
                        byte[] bytesDisposition = Encoding.UTF8.GetBytes(disposition);
                        smWrite.Write(bytesBoundary, 0, bytesBoundary.Length);
                        smWrite.Write(bytesDisposition, 0, bytesDisposition.Length);
                        smWrite.Write(fileBytes[i], 0, fileBytes[i].Length);
                    }
                    smWrite.Write(bytesBoundaryEnd, 0, bytesBoundaryEnd.Length);
                }
            }
            catch (Exception ex)
            {
                // A write failure is only logged. The code still requests the response, and that
                // failure path fills the HttpResult.
                Logger.Instance.Info("HttpRequest.cs", "UploadFilesRequestAsync", "Http upload files write failed for {0}", ex.Message);
            }
            try
            {
                Logger.Instance.Info("HttpRequest.cs", "UploadFilesRequestAsync", "UploadFiles request start");
                HttpWebResponse webResponse = await _httpWebRequest.GetResponseAsync() as HttpWebResponse;
                return RequestCallBack(webResponse);
            }
            catch (Exception ex)
            {
                Logger.Instance.Info("HttpRequest.cs", "UploadFilesRequestAsync", "Http upload files response failed for {0}", ex);
                return RequestCallBack(ex);
            }
        }

        /// <summary>
        /// Http请求返回成功时回调
        /// </summary>
        /// <param name="webResponse"></param>
        private HttpResult RequestCallBack(HttpWebResponse webResponse)
        {
            // Reads the status, the headers and the whole body as UTF-8. Error stays null, so
            // IsHasError is false. If reading throws, the method returns whatever fields were set
            // before the failure.
            HttpResult result = new HttpResult();
            try
            {
                    result.StatusCode = webResponse.StatusCode;
                result.Headers = webResponse.Headers;
                using (Stream stream = webResponse.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                    {
                    

                        string strResult = streamReader.ReadToEnd();
                        Logger.Instance.Info("HttpRequest.cs", "RequestCallBack", "Http response success for {0}", strResult);
                        result.Result = strResult;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Info("HttpRequest.cs", "RequestCallBack", "Http response Failed for {0}", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Http请求返回失败时回调
        /// </summary>
        /// <param name="ex"></param>
        private HttpResult RequestCallBack(Exception ex) {

            // Error is stored first, so IsHasError is true even when nothing else can be read.
            HttpResult result = new HttpResult();
            try
            {
                result.Error = ex;
                // Any exception other than WebException fails this cast. The catch below logs it,
                // and the result keeps only Error. Response is null when no reply arrived, as with
                // a timeout or a name-resolution failure.
                HttpWebResponse response = ((WebException)ex).Response as HttpWebResponse;
                if (response == null)
                {
                    return result;
                }
                result.StatusCode = response.StatusCode;
                result.Headers = response.Headers;
                // Error replies such as 404 or 500 can still carry a body. It is read here so
                // callers can inspect the server's message.
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string strResult = streamReader.ReadToEnd();
                        Logger.Instance.Info("HttpRequest.cs", "RequestCallBack", "Http response success for {0}", strResult);
                        result.Result = strResult;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Info("HttpRequest.cs", "RequestCallBack", "Http response Failed for {0}", e.Message);
            }

            return result;
        }
    }
}
