using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Evritra.Voice.Common.Settings
{
    /// <summary>
    /// Per-user settings of the meeting assistant, kept as "Name=value" lines in MTA.conf in the
    /// user's local application data folder (the file EntryPoint moves there from the machine-wide
    /// folder). Every write saves the whole file.
    /// </summary>
    public class MeetingAssistantSetting
    {
        private const string ClassName = nameof(MeetingAssistantSetting);
        private static readonly object _lock = new object();
        private static MeetingAssistantSetting _instance;

        private static readonly string SettingFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), RegistryManager.ProductFolder + @"\");

        /// <summary>
        /// Key names in the file, indexed by (int)SettingItem.
        /// </summary>
        private static readonly string[] mKeys =
        {
            "SavedPath", "MinimizeToTray", "SaveToCloud", "SmartKeyFunction", "AutoOpenSubtitle", "TranscribeBubble"
        };

        private readonly string mFilePath = SettingFolder + "MTA.conf";
        private readonly Dictionary<string, string> mValues = new Dictionary<string, string>();

        public enum SettingItem
        {
            SavedPath,
            MinimizeToTray,
            SaveToCloud,
            SmartKeyFunction,
            AutoOpenSubtitle,
            TranscribeBubble,

            // The records store reads the folder and the cloud switch under these names.
            RecordDir = SavedPath,
            CloudSwitch = SaveToCloud,
        }

        public static MeetingAssistantSetting Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new MeetingAssistantSetting();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Default records folder, used until the user picks another one.
        /// </summary>
        public string RecordFileDefaultPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Meeting Records");

        private MeetingAssistantSetting()
        {
            try
            {
                if (File.Exists(mFilePath))
                {
                    foreach (var line in File.ReadAllLines(mFilePath))
                    {
                        int index = line.IndexOf('=');
                        if (index > 0)
                        {
                            mValues[line.Substring(0, index)] = line.Substring(index + 1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "MeetingAssistantSetting", e.Message);
            }
        }

        /// <summary>
        /// An unset item reads as empty, except the records folder (its default path) and the
        /// cloud switch ("false"), whose readers build paths and parse booleans from them.
        /// </summary>
        public string ReadSetting(SettingItem item)
        {
            lock (mValues)
            {
                if (mValues.TryGetValue(mKeys[(int)item], out string value))
                {
                    return value;
                }
            }

            if (item == SettingItem.SavedPath)
            {
                return RecordFileDefaultPath;
            }

            return item == SettingItem.SaveToCloud ? "false" : string.Empty;
        }

        public void WriteSetting(SettingItem item, string value)
        {
            lock (mValues)
            {
                mValues[mKeys[(int)item]] = value ?? string.Empty;
                try
                {
                    Directory.CreateDirectory(SettingFolder);
                    var lines = new List<string>();
                    foreach (var pair in mValues)
                    {
                        lines.Add(pair.Key + "=" + pair.Value);
                    }

                    File.WriteAllLines(mFilePath, lines);
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, "WriteSetting", e.Message);
                }
            }
        }

        /// <summary>
        /// Folder that device firmware downloads go to.
        /// </summary>
        public string GetDownloadedFWFolderPath()
        {
            return SettingFolder + @"FW\";
        }

        /// <summary>
        /// Lower-case hex SHA-256 of a file's bytes.
        /// </summary>
        public string SHA256OnFile(string filePath)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(filePath))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLower();
            }
        }
    }
}
