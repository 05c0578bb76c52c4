using System;
using Microsoft.Win32;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Values the programs share through the registry. Machine-wide values (pipe name, update
    /// switches) sit under HKLM, which the service writes and every user reads; the user's own
    /// choices (auto start, user experience plan) sit under HKCU.
    /// </summary>
    public static class RegistryManager
    {
        private const string ClassName = nameof(RegistryManager);
        /// <summary>
        /// The product's folder under the vendor's ("Evritra\…"), as the settings file's path in the
        /// user's local application data names it.
        /// </summary>
        internal static readonly string ProductFolder = GetProductFolder();
        internal static readonly string ProductKey = @"SOFTWARE\" + ProductFolder;
        private static readonly string UpdateKey = ProductKey + @"\Update";
        private const string NamedPipeValue = "NamedPipeName";
        private const string UEPlanValue = "UEPlan";

        public static string GetNamedpipeName(string defaultName)
        {
            return ReadValue(Registry.LocalMachine, ProductKey, NamedPipeValue, defaultName);
        }

        public static bool SetNamedpipeName(string name)
        {
            return WriteValue(Registry.LocalMachine, ProductKey, NamedPipeValue, name);
        }

        public static string GetAutoStartup(string key, string defaultVal)
        {
            return ReadValue(Registry.CurrentUser, ProductKey, key, defaultVal);
        }

        public static void SetAutoStartup(string key, string value)
        {
            WriteValue(Registry.CurrentUser, ProductKey, key, value);
        }

        public static string GetAutoStart()
        {
            return GetAutoStartup(ConfigStrings.Key_AutoStartup, null);
        }

        public static void SetAutoStart(string value)
        {
            SetAutoStartup(ConfigStrings.Key_AutoStartup, value);
        }

        public static string GetUEPlan()
        {
            return ReadValue(Registry.CurrentUser, ProductKey, UEPlanValue, null);
        }

        public static void SetUEPlan(string value)
        {
            WriteValue(Registry.CurrentUser, ProductKey, UEPlanValue, value);
        }

        /// <summary>
        /// A switch of the update check: "1" or "true" is on, a missing value gives defaultVal.
        /// </summary>
        public static bool GetUpdateConfig(string name, bool defaultVal)
        {
            string value = ReadValue(Registry.LocalMachine, UpdateKey, name, null);
            if (string.IsNullOrEmpty(value))
            {
                return defaultVal;
            }
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetProductFolder()
        {
            string path = ClientConfigureWin32.filePath;
            int start = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).Length + 1;
            return path.Substring(start, path.LastIndexOf('\\') - start);
        }

        private static string ReadValue(RegistryKey root, string path, string name, string defaultVal)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(path, false))
                {
                    return key?.GetValue(name, defaultVal)?.ToString() ?? defaultVal;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ReadValue", $"{name}: {ex.Message}");
                return defaultVal;
            }
        }

        private static bool WriteValue(RegistryKey root, string path, string name, string value)
        {
            try
            {
                using (RegistryKey key = root.CreateSubKey(path))
                {
                    key.SetValue(name, value ?? string.Empty);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "WriteValue", $"{name}: {ex.Message}");
                return false;
            }
        }
    }
}
