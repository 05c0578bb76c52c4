/*
 * Stores and reads application settings through one configuration backend held by a lazily created
 * shared manager. Init must run first: it installs the Win32 backend, which creates the settings
 * file and the notification file if they are absent. Until then every read returns the caller's
 * default, every write does nothing and SectionExists is false. The Win32 backend keeps sections
 * and keys in INI files through the kernel32 profile functions. The UWP backend keeps them in the
 * app's local settings and nested containers, and reads the auto-start setting through
 * RegistryManager when isRegistry is set.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Evritra.Voice.Common
{
    public class ClientConfigManager
    {
        private static ClientConfigManager _sInstance;
        /// <summary>
        /// Null until Init runs; each public method checks it and falls back to the default value
        /// or to doing nothing.
        /// </summary>
        private ClientConfigureBase _clientConfigure;
        public string ClientChannel { get; set; }
        private static readonly string ClassName = "ClientConfigManager";
        private static readonly object _sLock = new object();

        private ClientConfigManager()
        {

        }

        public static ClientConfigManager Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ClientConfigManager();
                        }
                    }
                }

                return _sInstance;
            }
        }

        /// <summary>
        /// Calling Init again replaces the backend with a new Win32 instance and repeats its file
        /// checks.
        /// </summary>
        public void Init()
        {
            _clientConfigure = new ClientConfigureWin32();
            _clientConfigure.Init();
            Logger.Instance.Info(ClassName, "Init", "ClientConfigureWin32");
            return;
        }

        /// <summary>
        /// Returns defaultVal unchanged before Init. After Init it returns the backend's result,
        /// which in the Win32 backend is null whenever the text read back is empty, even if
        /// defaultVal was an empty string.
        /// </summary>
        public string Read(string section, string key, string defaultVal = null, bool isRegistry = false)
        {
            string value = defaultVal;
            if (_clientConfigure != null)
            {
                value = _clientConfigure.Read(section, key, defaultVal, isRegistry);
            }

            return value;
        }

        public void Write(string section, string key, string value, bool isRegistry = false)
        {
            if (_clientConfigure != null)
            {
                _clientConfigure.Write(section, key, value, isRegistry);
            }

            return;
        }

        /// <summary>
        /// Follows the same rules as Read, but against the INI file at filePath instead of the
        /// settings file.
        /// </summary>
        public string BasicRead(string section, string key, string filePath, string defaultVal = null)
        {
            string value = defaultVal;
            if (_clientConfigure != null)
            {
                value = _clientConfigure.BasicRead(section, key, filePath, defaultVal);
            }

            return value;
        }

        public void BasicWrite(string section, string key, string value, string filePath)
        {
            if (_clientConfigure != null)
            {
                _clientConfigure.BasicWrite(section, key, value, filePath);
            }

            return;
        }

        public string ReadNotification(string section, string key, string defaultVal = null)
        {
            string value = defaultVal;
            if (_clientConfigure != null)
            {
                value = _clientConfigure.ReadNotification(section, key, defaultVal);
            }

            return value;
        }

        public void WriteNotification(string section, string key, string value)
        {
            if (_clientConfigure != null)
            {
                _clientConfigure.WriteNotification(section, key, value);
            }

            return;
        }
        public bool SectionExists(string section)
        {
            return _clientConfigure != null && _clientConfigure.SectionExists(section);
        }
    }

    /// <summary>
    /// Contract that every settings backend fulfils; section and key pairs are INI entries in the
    /// Win32 backend, and flat keys or child containers in the UWP one.
    /// </summary>
    public abstract class ClientConfigureBase
    {
        /// <summary>
        /// Sub class must call init to prepare conf file and key values if not exist. 
        /// </summary>
        public abstract void Init();
        /// <summary>
        /// If key does not exist, will return defaultVal
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultVal"></param>
        /// <returns></returns>
        public abstract string Read(string section, string key, string defaultVal = null, bool isRegistry = false);
        public abstract void Write(string section, string key, string value, bool isRegistry = false);
        public abstract void BasicWrite(string section, string key, string value, string filePath);

        public abstract string BasicRead(string section, string key, string filePath, string defaultVal = null);

        public abstract string ReadNotification(string section, string key, string defaultVal = null);
        public abstract void WriteNotification(string section, string key, string value);

        public abstract bool SectionExists(string section);
    }

    public class ClientConfigureWin32 : ClientConfigureBase
    {
        /// <summary>
        /// Both paths sit under the user's local application data folder; Init creates their folder
        /// and files when they are missing.
        /// </summary>
        internal static readonly string filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Evritra\\ThinkPlus Meeting Assistant\\AMM.conf";

        private static string notificationFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Evritra\\ThinkPlus Meeting Assistant\\ToastNotification.ini";

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "WritePrivateProfileString")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetPrivateProfileString")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        public override void Init()
        {
            try
            {
                // The notification file is created empty, with no byte order mark, and is later
                // read through the ANSI entry point.
                if (!System.IO.File.Exists(notificationFilePath))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(notificationFilePath));

                    System.IO.FileStream fs = System.IO.File.Create(notificationFilePath);
                    fs.Close();
                }
                if (!System.IO.File.Exists(filePath))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));

                    // Opening and closing a UTF-16 StreamWriter leaves a file holding only the
                    // byte order mark, which makes the profile functions store Unicode text in it.
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, false, System.Text.Encoding.Unicode))
                    {
                        sw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged; later profile reads on a missing file return
                // their default values.
                Logger.Instance.Error("ClientConfigManager", "Init", "Failed for " + ex.Message);
            }
        }

        /// <summary>
        /// With the default ANSI character set the runtime binds this to GetPrivateProfileStringA,
        /// which fills a byte buffer that ReadNotification decodes itself.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern uint GetPrivateProfileStringA(string section, string key, string def, byte[] retVal, int size, string filePath);

        /// <summary>
        /// Values are read into a 255-character buffer, so a longer value comes back cut to 254
        /// characters. An empty result, whether from an empty value or an empty default, becomes
        /// null. isRegistry is ignored in this backend.
        /// </summary>
        public override string Read(string section, string key, string defaultVal = null, bool isRegistry = false)
        {
            var retValue = new StringBuilder(255);
            GetPrivateProfileString(section, key, defaultVal, retValue, 255, filePath);
            if (retValue.Length <= 0)
            {
                return null;
            }
            return retValue.ToString();

        }

        public override void Write(string section, string key, string value, bool isRegistry = false)
        {
            // As the profile API defines, a null value removes the key, and a null key removes the
            // whole section.
            WritePrivateProfileString(section, key, value, filePath);
        }

        public override void BasicWrite(string section, string key, string value, string filePath)
        {
            WritePrivateProfileString(section, key, value, filePath);
        }

        public override string BasicRead(string section, string key, string filePath, string defaultVal = null)
        {
            int retValueSize = 255;
            var retValue = new StringBuilder(retValueSize);
            GetPrivateProfileString(section, key, defaultVal, retValue, retValueSize, filePath);
            if (retValue.Length <= 0)
            {
                return null;
            }
            return retValue.ToString();
        }

        /// <summary>
        /// Unlike Read, an absent key with a null default gives an empty string rather than null,
        /// because count is zero. With a null section the API lists all section names, each ending
        /// in a null character, and SectionExists relies on that.
        /// </summary>
        public override string ReadNotification(string section, string key, string defaultVal = null)
        {

            Byte[] lpdata = new byte[255];
            var count = GetPrivateProfileStringA(section, key, defaultVal, lpdata, 255, notificationFilePath);

            // count is the number of bytes copied, without the final terminator, so only the
            // filled bytes are decoded.
            return Encoding.Default.GetString(lpdata, 0, (int)count);
        }

        public override void WriteNotification(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, notificationFilePath);
        }

        /// <summary>
        /// Reads through the shared manager rather than through this object, so it sees whichever
        /// backend the manager holds.
        /// </summary>
        public override bool SectionExists(string section)
        {
            bool result = false;
            try
            {
                Logger.Instance.Info("ClientConfigManager", "SectionExists", "begin");
                var spliteStr = new System.Collections.Generic.List<string>();
                // A null section and key ask for the list of section names; only the first 255
                // bytes of that list are returned.
                var sectionsValue = ClientConfigManager.Instance.ReadNotification(null, null, null);

                if (sectionsValue != null)
                {
                    int start = 0;
                    for (int i = 0; i < sectionsValue.Length; i++)
                    {
                        if (sectionsValue[i] == '\n')
                        {
                            spliteStr.Add(sectionsValue.Substring(start, i - start));
                            start = i + 1;
                        }
                    }
                    Logger.Instance.Info("ClientConfigManager", "SectionExists", "End");
                    // A null section makes Contains throw, and the catch turns that into false.
                    result = sectionsValue.Contains(section);
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ClientConfigManager", "SectionExists", "Failed for " + ex.Message);
            }

            return result;
        }
    }

    /// <summary>
    /// Settings live in the app's local settings as flat values keyed by section followed directly
    /// by key, with no separator. Notification entries live in one child container per section,
    /// under a single Notification container.
    /// </summary>
    public class ClientConfigureUWP : ClientConfigureBase
    {
        Windows.Storage.ApplicationDataContainer _localSettings = Windows.Storage.ApplicationData.Current.LocalSettings;
        Windows.Storage.ApplicationDataContainer _notificationContainer;
        /// <summary>
        /// Must run before any notification method, because those methods use
        /// _notificationContainer directly.
        /// </summary>
        public override void Init()
        {
            _notificationContainer = _localSettings.CreateContainer("Notification", Windows.Storage.ApplicationDataCreateDisposition.Always);
        }

        public override string Read(string section, string key, string defaultVal = null, bool isRegistry = false)
        {
            // With isRegistry set the key goes to RegistryManager and section is unused.
            if (isRegistry)
            {
                return RegistryManager.GetAutoStartup(key, defaultVal);
            }
            else if (_localSettings.Values.ContainsKey(section + key))
                return _localSettings.Values[section + key]?.ToString();
            else
                return defaultVal;
        }

        public override void Write(string section, string key, string value, bool isRegistry = false)
        {
            if (isRegistry)
            {
                RegistryManager.SetAutoStartup(key, value);
            }
            else
            {
                _localSettings.Values[section + key] = value;
            }
        }

        public override void BasicWrite(string section, string key, string value, string filePath)
        {
        }

        public override string BasicRead(string section, string key, string filePath, string defaultVal = null)
        {
            return "";
        }

        /// <summary>
        /// An existing section with an empty key is deleted as a whole; a missing section is
        /// created and the value is stored in it. Errors are logged, not thrown.
        /// </summary>
        public override void WriteNotification(string section, string key, string value)
        {
            try
            {
                if (_notificationContainer.Containers.ContainsKey(section))
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        _notificationContainer.Containers[section].Values[key] = value;
                    }
                    else
                    {
                        //delete all content in conf
                        _notificationContainer.DeleteContainer(section);
                    }
                }
                else
                {
                    var newContainer = _notificationContainer.CreateContainer(section, Windows.Storage.ApplicationDataCreateDisposition.Always);
                    newContainer.Values[key] = value;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ClientConfigManager", "WriteNotification", "Failed for " + ex.Message);
            }

        }

        public override string ReadNotification(string section, string key, string defaultVal = null)
        {
            // An empty section lists every section name, each followed by a null character, with
            // defaultVal placed in front; this is the same form as the Win32 section list.
            // Otherwise a missing section, a missing key or an empty key gives defaultVal.
            if (string.IsNullOrEmpty(section))
            {
                //Return all sections in the conf file.
                foreach (var s in _notificationContainer.Containers.Keys)
                {
                    defaultVal = defaultVal + s + "\0";
                }
                return defaultVal;
            }
            else
            {
                if (_notificationContainer.Containers.ContainsKey(section))
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        if (_notificationContainer.Containers[section].Values.ContainsKey(key))
                            return _notificationContainer.Containers[section].Values[key].ToString();
                    }
                }
                return defaultVal;
            }
        }

        public override bool SectionExists(string section)
        {
            // True only when a child container with exactly that name exists.
            if (_notificationContainer.Containers.ContainsKey(section))
                return true;
            else
                return false;
        }
    }
}
