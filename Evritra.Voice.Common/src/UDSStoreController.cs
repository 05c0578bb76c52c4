/*
 * Stores meeting files in a UDS storage partition through its REST API, sending UDSAuth's bearer
 * token with each request. Each public network method first checks UDSAuth.Instance.IsAuthed and
 * returns null or false when not signed in. GetRootId fetches the partition's root folder id,
 * creating the folder on a 404, and caches it for ListFolder and UploadFile, which look it up
 * themselves when it is empty. ListFolder pages through the folder's items, and UploadFile sends a
 * file's bytes with a metadata header. The download-link and delete calls work on resource ids.
 */
using Evritra.Voice.Common.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;


namespace Evritra.Voice.Common
{
    public class UDSStoreController
    {
        private static readonly string ClassName = "UDSStoreController";
        private static readonly object _sLock = new object();
        private static UDSStoreController _sInstance = null;
        /// <summary>
        /// Static and set by each constructor call from ServerSetting.IsPVT(), so every URL below
        /// uses the QA or production storage host.
        /// </summary>
        private static string Host;
        private static readonly string partitionID = "meeting_assistant_partition";


        /// <summary>
        /// Same double-checked locking as UDSAuth.Instance.
        /// </summary>
        public static UDSStoreController Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new UDSStoreController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// Empty until GetRootId succeeds. Nothing here clears it afterwards, so it outlives a
        /// sign-out.
        /// </summary>
        private string _rootFolderID = string.Empty;
        /// <summary>
        /// Shared result list: ListFolder clears and refills it and returns this same instance, so
        /// a caller's reference changes on the next ListFolder call.
        /// </summary>
        private List<UDSFileInfo> _sFilesList = new List<UDSFileInfo>();

        public UDSStoreController()
        {
            if (ServerSetting.IsPVT())
            {
                Host = "https://api.qa.uds.example/consumer-storage-service";
            }
            else
            {
                Host = "https://api.uds.example/consumer-storage-service";
            }
        }

        /// <summary>
        /// Lists the folder twice, uploads three numbered files from a fixed local path as new
        /// resources, then lists once more. Being async void, it cannot be awaited by callers.
        /// </summary>
        public async void UnitTest()
        {
            // 0. 获取文件夹dir的Id
            await ListFolder();

            // 1. 上传文件
            await ListFolder();
            for (int i = 0; i < 3; ++i)
            {
                await UploadFile(string.Format(@"D:\Caption{0}.txt", i));
            }

            await ListFolder();
        }

        /// <summary>
        /// Reads the partition folder and caches its resourceId in _rootFolderID. Returns null when
        /// signed out or on any failure.
        /// </summary>
        public async Task<string> GetRootId()
        {
            Logger.Instance.Info(ClassName, "GetRootId");
            if (!UDSAuth.Instance.IsAuthed)
            {
                return null;
            }
            try
            {
                string url = $"{Host}/v1/partitions/{partitionID}/folder";
                HttpRequest httpRequest = new HttpRequest(url, GenerateHeaders());
                httpRequest.HttpWebRequest.Accept = "application/json";
                var result = await httpRequest.GetRequestAsync();

                // After a failed create, control falls through to the original 404 result, which
                // has an error, so the method returns null.
                if (result.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    Logger.Instance.Info(ClassName, $"Create a new folder");
                    url = $"{Host}/v1/folders";
                    httpRequest = new HttpRequest(url, GenerateHeaders());
                    httpRequest.HttpWebRequest.ContentType = "application/json";
                    // 不支持Accept相关的请求头，会造成verify expect错误
                    // 创建一个根文件夹
                    JObject req = new JObject();
                    req.Add("name", "meeting");
                    req.Add("partition_id", partitionID);
                    var r = httpRequest.PostSrtingRequestAsync(req.ToString());
                    HttpResult res = await r;
                    if (!res.IsHasError)
                    {
                        // 添加成功再获取一遍
                        Logger.Instance.Info(ClassName, $"Create success");
                        // After a successful create, the GET is repeated through a recursive call,
                        // so the id is read by the same code path.
                        return await GetRootId();
                    }
                }

                // Reached for any status other than 404. A body without resourceId leaves the
                // cache unchanged and returns null.
                if (!result.IsHasError)
                {
                    JObject json = JObject.Parse(result.Result);
                    if (json != null && json["resourceId"] != null)
                    {
                        _rootFolderID = json["resourceId"].ToString();
                        Logger.Instance.Info(ClassName, "GetRootDir", _rootFolderID);
                        return _rootFolderID;
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.Instance.Error(ClassName, "GetRootDir", e.Message);
            }

            return null;
        }

        public async Task<List<UDSFileInfo>> ListFolder()
        {
            Logger.Instance.Info(ClassName, "ListFolder");
            // Cleared before the sign-in check, so a call while signed out also empties the list a
            // caller may hold.
            _sFilesList.Clear();

            if (!UDSAuth.Instance.IsAuthed)
            {
                return null;
            }
            // If GetRootId fails, the id stays empty and the request below goes out with an empty
            // folder segment.
            if (string.IsNullOrEmpty(_rootFolderID))
            {
                // 获取RootID
                await GetRootId();
            }

            try
            {
                // page is zero-based, and each request asks for 100 items.
                int page = 0;
                int size = 100;
                for (; ; )
                {
                    // 查找文件列表
                    string url = $"{Host}/v1/folders/{_rootFolderID}/items?page={page}&size={size}";
                    HttpRequest httpRequest = new HttpRequest(url, GenerateHeaders());
                    httpRequest.HttpWebRequest.Accept = "application/json";
                    var r = await httpRequest.GetRequestAsync();
                    // An error on any page abandons the whole listing and returns null rather than
                    // the files collected so far.
                    if (r.IsHasError)
                    {
                        break;
                    }

                    Logger.Instance.Info(ClassName, "ListFolder", $"{r.Result}");
                    var res = JsonConvert.DeserializeObject<ListFolderRes>(r.Result);
                    foreach (var et in res.entries)
                    {
                        // Only nodes typed exactly FILE are kept, by ordinal case-sensitive
                        // comparison; other node types are skipped.
                        if (string.Equals("FILE", et.nodeType))
                        {
                            // 文件类型
                            _sFilesList.Add(new UDSFileInfo()
                            {
                                resourceId = et.resourceId,
                                name = et.name,
                                hash = et.hash
                            });
                        }
                    }

                    // Stops once the pages fetched cover total_count. Example with 250 items: page
                    // 0 (100 > 250 false), page 1 (200 > 250 false), page 2 (300 > 250) returns.
                    // With exactly 200, page 2 is still requested before 300 > 200 ends the loop.
                    if ((res.page_number + 1) * size > res.total_count)
                    {
                        // 获取完成
                        return _sFilesList;
                    }

                    ++page;
                }
            }
            catch (System.Exception e)
            {
                Logger.Instance.Error(ClassName, "ListFolder", e.Message);
            }

            return null;
        }

        /// <summary>
        /// Returns the server's file_id, or null when signed out, the file is missing, no root id
        /// can be found, or the request fails. A null resourceID creates a new file under a fresh
        /// GUID; a given id posts to the update path with that id.
        /// </summary>
        public async Task<string> UploadFile(string pathName, string resourceID = null)
        {
            if (!UDSAuth.Instance.IsAuthed)
            {
                return null;
            }
            Logger.Instance.Info(ClassName, "UploadFile", "start upload " + pathName);
            FileInfo localFile = new FileInfo(pathName);
            if (!localFile.Exists)
            {
                Logger.Instance.Error(ClassName, "UploadFile", "Cannot found " + pathName);
                return null;
            }

            // The whole file is read into memory, since both the hash in the metadata and the
            // upload body need the bytes.
            FileStream fs = new FileStream(pathName, FileMode.Open);
            byte[] byteArray = new byte[fs.Length];
            fs.Read(byteArray, 0, byteArray.Length);
            fs.Close();
            // GetRootId is called only when no id is cached, because && stops at the first false
            // test.
            if (string.IsNullOrEmpty(_rootFolderID) && string.IsNullOrEmpty(await GetRootId()))
            {
                Logger.Instance.Error(ClassName, "UploadFile", "upload " + pathName + " FAILED");
                return null;
            }
            // 必须进行编码，否则中文和空格、等特殊字符会造成签名错误
            string encodedFileName = System.Web.HttpUtility.UrlEncode(localFile.Name);
            // Sent as JSON in the x-file-metadata header rather than the body. size_in_bytes comes
            // from FileInfo, hash from GetBytesHash, and parent places the file in the root
            // folder.
            Dictionary<string, Object> meta_json = new Dictionary<string, Object>
            {
                { "partition_id", partitionID },
                { "file_name", encodedFileName },
                { "resource_id", resourceID == null ? Guid.NewGuid().ToString() : resourceID },
                { "hash", GetBytesHash(byteArray) },
                { "size_in_bytes", localFile.Length },
                { "parent", new Dictionary<string, string> { { "id", _rootFolderID } } }
            };
            try
            {
                string url = $"{Host}/v1/files";
                if (resourceID != null)
                {
                    // 更新文件需要添加路径
                    url += "/update";
                }
                var headers = GenerateHeaders();
                headers.Add("x-file-metadata", JsonConvert.SerializeObject(meta_json));
                HttpRequest httpRequest = new HttpRequest(url, headers);
                HttpResult result = await httpRequest.UploadFileRequestAsync(byteArray, encodedFileName);

                if (!result.IsHasError)
                {
                    JObject json = JObject.Parse(result.Result);
                    if (json != null && json["file_id"] != null)
                    {
                        string fileID = json["file_id"].ToString();
                        Logger.Instance.Info(ClassName, "UploadFile", "upload " + pathName + " SUCCESS");
                        return fileID;
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.Instance.Error(ClassName, "UploadFile", e.Message);
            }

            Logger.Instance.Error(ClassName, "UploadFile", "upload " + pathName + " FAILED");
            return null;
        }

        /// <summary>
        /// Returns the uri field of the server's download-link response, or null when signed out or
        /// on any failure.
        /// </summary>
        public async Task<string> GetFileDownloadLink(string resourceId)
        {
            if (!UDSAuth.Instance.IsAuthed)
            {
                return null;
            }
            Logger.Instance.Info(ClassName, "GetFileDownloadLink", resourceId);
            try
            {
                string url = $"{Host}/v1/files/{resourceId}/download-link";
                HttpRequest httpRequest = new HttpRequest(url, GenerateHeaders());
                var result = await httpRequest.GetRequestAsync();

                if (!result.IsHasError)
                {
                    JObject json = JObject.Parse(result.Result);
                    if (json != null && json["uri"] != null)
                    {
                        string link = json["uri"].ToString();

                        Logger.Instance.Info(ClassName, "GetFileDownloadLink", link);
                        return link;
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.Instance.Error(ClassName, "QueryFileDownloadLink", e.Message);
            }

            return null;
        }

        /// <summary>
        /// Sends DELETE for the resource. Returns true for any response without an error, and false
        /// when signed out or on failure.
        /// </summary>
        public async Task<bool> DeleteFile(string resourceId)
        {
            if (!UDSAuth.Instance.IsAuthed)
            {
                return false;
            }
            Logger.Instance.Info(ClassName, "DeleteFile", resourceId);
            try
            {
                string url = $"{Host}/v1/files/{resourceId}";
                HttpRequest httpRequest = new HttpRequest(url, GenerateHeaders());
                var result = await httpRequest.DeleteRequestAsync();

                if (!result.IsHasError)
                {
                    Logger.Instance.Info(ClassName, "DeleteFile", "delete " + resourceId+ " SUCCESS");
                    return true;
                }
            }
            catch (System.Exception e)
            {
                Logger.Instance.Error(ClassName, "DeleteFile", e.Message);
            }

            Logger.Instance.Warn(ClassName, "DeleteFile", "delete " + resourceId + " FAILED");
            return false;
        }

        /// <summary>
        /// Returns the lowercase SHA-256 hex of a local file, in the same format as the hash sent
        /// with uploads. Returns an empty string when the file is missing or reading fails.
        /// </summary>
        public string GetFileHash(string pathName)
        {
            try
            {
                if (File.Exists(pathName))
                {
                    byte[] fileData = File.ReadAllBytes(pathName);
                    return GetBytesHash(fileData);
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        // UDS Store接口签名需要的请求头生成
        private Dictionary<string, string> GenerateHeaders()
        {
            // Returns a new dictionary on each call, so UploadFile can add its metadata header
            // without affecting other requests. The token is read at call time, so a refresh by
            // UDSAuth's timer applies to the next request.
            return new Dictionary<string, string> { { "Authorization", "Bearer " + UDSAuth.Instance.Token } };
        }

        private string GetBytesHash(byte[] buffer)
        {
            SHA256Managed sha256 = new SHA256Managed();
            // BitConverter gives dash-separated uppercase pairs such as AB-CD. Removing the dashes
            // and lowercasing yields 64 hex characters.
            return BitConverter.ToString(sha256.ComputeHash(buffer), 0).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Matches one listing page's JSON for JsonConvert. entries holds the items, page_number
        /// the page returned, and total_count the count that ListFolder's paging loop compares
        /// against.
        /// </summary>
        class ListFolderRes
        {
            public Entries[] entries { get; set; }
            public int page_number { get; set; }
            public int total_count { get; set; }
        }

        public class Entries
        {
            public string resourceId { get; set; }
            public string name { get; set; }
            public string hash { get; set; }
            public string nodeType { get; set; }
        }
    }

}
