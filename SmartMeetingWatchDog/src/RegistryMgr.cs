/*
 * Reads, writes and deletes single named registry values under a caller-given base key and subkey
 * path, swallowing every exception so registry failures never reach callers. Each method opens the
 * subkey in a using block so the handle is closed even when a call throws, and a null or empty
 * name makes each call do nothing.
 */
using Microsoft.Win32;

namespace SmartMeetingWatchDog
{
    public class RegistryMgr
    {
        public static string InstallPath = "";
        /// <summary>
        /// CreateSubKey creates the key when it is missing, so a value under a new key path is
        /// written.
        /// </summary>
        public static void WriteValue(RegistryKey baseKey, string keyPath, string name, object value)
        {
            try
            {
                //Opening the registry key  
                using (RegistryKey key = baseKey.CreateSubKey(keyPath))
                {
                    if (key != null && !string.IsNullOrEmpty(name))
                    {
                        key.SetValue(name, value);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns an empty string when the subkey is missing, the name is empty or an exception
        /// occurs, but a missing value under an existing subkey yields null from GetValue.
        /// </summary>
        public static object ReadValue(RegistryKey baseKey, string keyPath, string name)
        {
            try
            {
                //Opening the registry key  
                using (RegistryKey key = baseKey.OpenSubKey(keyPath))
                {
                    if (key != null && !string.IsNullOrEmpty(name))
                    {
                        return key.GetValue(name);
                    }
                }
            }
            catch
            {
            }

            return "";
        }
        /// <summary>
        /// The subkey is opened writable because deleting through a read-only handle throws, and
        /// the empty catch would hide that failure.
        /// </summary>
        public static void DeleteValue(RegistryKey baseKey, string keyPath, string name)
        {
            try
            {
                //Opening the registry key  
                using (RegistryKey key = baseKey.OpenSubKey(keyPath, true))
                {
                    if (key != null && !string.IsNullOrEmpty(name))
                    {
                        key.DeleteValue(name);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
