/*
 * Decides whether a newer Meeting Assistant release exists by comparing the installed version with
 * the one in an XML feed. Check runs the whole path in order: it reads the local version from the
 * registry, picks the test or release feed from a registry flag, downloads the feed, parses it
 * into UpdateInfo and sets HasNewVersion. Failures along the way turn into empty or null values,
 * so Check then reports no new version instead of failing. The one exception is a malformed
 * version string, which still throws.
 */
using log4net;
using log4net.Plugin;
using Evritra.Voice.Common;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace Evritra.Voice.MeetingAssistant.Upgrade
{
    public class UpgradeChecker
    {
        private const string ClassName = "UpgradeChecker";
        /// <summary>
        /// Both feed URLs are built once per instance, so a changed app setting takes effect only
        /// for checkers created afterwards.
        /// </summary>
        private readonly string _testUpdateInfoUrl = UpdateServerURL + "dtsw/test/MeetingAssistant/MeetingAssistant.xml";
        private readonly string _updateInfoUrl = UpdateServerURL + "dtsw/MeetingAssistant/MeetingAssistant.xml";
        /// <summary>
        /// Ten seconds, in milliseconds, applied to each request attempt.
        /// </summary>
        private const int HttpRequestTimeout = 10*1000;

        /// <summary>
        /// The feed server: the "UpdateServerURL" app setting where one is given, else the release host.
        /// </summary>
        private static string UpdateServerURL
        {
            get
            {
                string url = ConfigurationManager.AppSettings["UpdateServerURL"];
                return string.IsNullOrEmpty(url) ? "https://downloads.vendor.example/" : url.TrimEnd('/') + "/";
            }
        }

        /// <summary>
        /// Holds the result of the most recent Check and stays false until Check has run.
        /// </summary>
        public bool HasNewVersion = false;

        /// <summary>
        /// Set only when ParseDataXml succeeds, so a failed parse leaves the previous value in
        /// place.
        /// </summary>
        public UpdateInfoData UpdateInfo;

        [DllImport("wininet.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        private static extern bool InternetGetConnectedState(out int description, int reservedValue);

        /// <summary>
        /// Any exception from the native call is logged and treated as offline, so the caller
        /// always gets a bool.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            try
            {
                int d;
                return NativeHelper.InternetGetConnectedState(out d, 0);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "IsInternetAvailable", "Failed for " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes up to three attempts and re-checks connectivity before each one, so a lost
        /// connection ends the loop early. The result is the feed text, or "" if no attempt
        /// produced it.
        /// </summary>
        private string DownLoadUpdateInfo(bool isTest)
        {
            string xml = "";
            string url = isTest ? _testUpdateInfoUrl : _updateInfoUrl;
            int attempts = 0;
            while (IsInternetAvailable() && attempts < 3)
            {
                try
                {
                    ++attempts;
                    var req = (HttpWebRequest)WebRequest.Create(url);
                    req.Timeout = HttpRequestTimeout;

                    // GetResponse throws on most error statuses, and the outer catch logs the
                    // exception and the loop tries again.
                    var resp = (HttpWebResponse)req.GetResponse();
                    if (resp.StatusCode != HttpStatusCode.OK)
                    {
                        Logger.Instance.Info(ClassName, "DownLoadUpdateInfo", "Wait HttpWebResponse obj timeout");
                        resp.Close();
                        resp.Dispose();
                        // A non-OK response is closed first so its connection is freed, and then
                        // it counts as a used attempt.
                        continue;
                    }
                    using (var respStrm = resp.GetResponseStream())
                    {
                        using (var sr = new StreamReader(respStrm, System.Text.Encoding.GetEncoding("utf-8")))
                        {
                            try
                            {
                                xml = sr.ReadToEnd();
                            }
                            catch (Exception e)
                            {
                                Logger.Instance.Error(ClassName, "DownLoadUpdateInfo", "Failed for {0}}", e.Message);
                            }
                            finally
                            {
                                sr.Close();
                                sr.Dispose();
                                resp.Close();
                                resp.Dispose();
                            }
                            // This break runs even when ReadToEnd failed, so a read error ends the
                            // retries with xml still "".
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, "DownLoadUpdateInfo", "Failed for {0}}", e.Message);
                }
            }
            return xml;
        }

        //Parse from XML file
        private UpdateInfoData ParseDataXml(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities named in the downloaded XML are not
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(data);
                XmlNodeList nodes = xmlDoc.GetElementsByTagName("meetingassistant");

                UpdateInfoData result = new UpdateInfoData();
                // If the feed has several meetingassistant elements or repeats a child, the value
                // read last wins.
                foreach (XmlNode node in nodes)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode.Name == "url")
                        {
                            result.DownloadURL = childNode.InnerText;
                        }
                        else if (childNode.Name == "version")
                        {
                            result.Version = childNode.InnerText;
                        }
                        else if (childNode.Name == "title")
                        {
                            result.Title = childNode.InnerText;
                        }
                        else if (childNode.Name == "installArguments")
                        {
                            result.InstallArguments = childNode.InnerText;
                        }
                        else if (childNode.Name == "forceUpdate")
                        {
                            // bool.Parse accepts only "true" or "false" in any letter case, and
                            // any other text throws, which makes the whole parse return null.
                            result.IsForce = bool.Parse(childNode.InnerText);
                        }
                        else if (childNode.Name == "needKnow")
                        {
                            result.NeedToKnow = childNode.InnerText;
                        }
                        else if (childNode.Name == "updateContent")
                        {
                            // An updateContent element without a lang attribute throws here and
                            // voids the parse, while any other language value is ignored.
                            if (childNode.Attributes["lang"].Value == "zh-CN")
                                result.UpdateContents_zh = childNode.InnerText;
                            else if (childNode.Attributes["lang"].Value == "en-US")
                                result.UpdateContents_en = childNode.InnerText;
                        }
                    }
                }
                this.UpdateInfo = result;
                return result;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "ParseDataXml", "Failed for {0}}", e.Message);
            }
            return null;
        }


        /// <summary>
        /// Returns true only when version1, the local one, is lower. Version compares each part as
        /// a number, so "1.2.9" against "1.2.10" gives true. A malformed string makes the Version
        /// constructor throw, and nothing here catches it.
        /// </summary>
        private bool IsNewVersion(string version1, string version2)
        {
            Logger.Instance.Info(ClassName, "IsNewVersion", "Ver1=" + version1 + ", Ver2=" + version2);

            if (string.IsNullOrEmpty(version1) || string.IsNullOrEmpty(version2))
            {
                Logger.Instance.Info(ClassName, "IsNewVersion", "Ver1 or Ver2 invalid.");
                return false;
            }

            Version ver1 = new Version(version1);
            Version ver2 = new Version(version2);
            return ver1 < ver2;
        }

        private string GetCurrentAppVersion()
        {
            // If the key or value is missing, the result is "", which IsNewVersion treats as no
            // update.
            var hkey = Registry.LocalMachine.OpenSubKey("software\\evritra\\ThinkPlus Meeting Assistant");
            if (hkey != null)
            {
                string appVersion = hkey.GetValue("version", "").ToString();
                hkey.Close();
                return appVersion;
            }
            return "";
        }


        public bool Check()
        {
            string localVersion = GetCurrentAppVersion();
            // The registry flag picks the test feed over the release feed and defaults to false.
            bool testUpdate = RegistryManager.GetUpdateConfig("testupdate", false);
            string xml = DownLoadUpdateInfo(testUpdate);
            var serverVersionInfo = ParseDataXml(xml);
            // A failed download or parse gives null here, so HasNewVersion becomes false.
            string serverVersion = serverVersionInfo?.Version;
            this.HasNewVersion = IsNewVersion(localVersion, serverVersion);
            return HasNewVersion;
        }
    }
}
