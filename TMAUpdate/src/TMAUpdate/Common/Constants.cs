/*
 * Shared constants for the updater: run modes, command-line switch names, message strings that
 * report a detection result, update and window states, and numeric error codes and log levels.
 */
using System;
using System.Runtime.InteropServices;

namespace TMAUpdate.Common
{
    public enum RunMode
    {
        Foreground,AskforUpdate,AutoUpdate
    }

    /// <summary>
    /// Field order and types follow the Win32 COPYDATASTRUCT layout, so reordering them breaks
    /// marshalling. lpData is marshalled as a pointer to an ANSI string.
    /// </summary>
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }

    public static class CommandLineArgs
    {
        public const string CheckOnly = "checkonly";
        public const string CheckAndPrompt = "checkandprompt";
        public const string PromptOnly = "promptonly";
        public const string UpdateDirect = "update_direct";
    }


    public static class MessageDefination
    {
        public const string NewVersionDetected = "newversiondetected";
        public const string NoNewVersionDetected = "newversionnotdetected";
    }

    public enum UpdateStatus
    {
        /// <summary>
        /// Only Unknown is set explicitly, to 0, and the members after it count on from 1 to 7.
        /// </summary>
        Unknown = 0, GetUpdateInfo, Downloading, Downloaded, Installing, Installed, NoNewVersion, Error

    }

    public enum UpdateWindowMode
    {
        None, ReadyToUpdate, Downloading, Installing, Completed
    }

    public enum DownLoadFileStatus
    {
        LocalFile_NoFile, LocalFile_UnDownLoaded, LocalFile_DownLoaded
    }

    /// <summary>
    /// The numbers are fixed explicitly, so adding members does not shift existing codes.
    /// </summary>
    public enum UpdateErrorCode
    {
        Succeed = 0,
        ERR_NoUpdateInfo = 1004,
        ERR_NoLocalFileInfo = 1005,
        ERR_Download_Failed = 1006,
        ERR_Install_Failed = 1007,
        ERR_Unknow = 1100
    }

    public enum LogLevel
    {
        /// <summary>
        /// The levels rise from OFF at 0 to DEBUG at 5.
        /// </summary>
        OFF =0,
        FATAL = 1,
        ERROR = 2,
        WARN = 3,
        INFO = 4,
        DEBUG = 5,
        NOUSE = 10
    }
}
