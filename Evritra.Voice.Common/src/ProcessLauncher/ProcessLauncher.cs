/*
 * Starts an executable either with Process.Start as a child of this process or inside the session
 * attached to the physical console. The console path queries that session's user token, duplicates
 * it as a primary token, builds the user's environment block from it and hands them to
 * CreateProcessAsUser on the interactive desktop. Tokens and the block are released whether the
 * launch works or not, and the child's handles are closed at once, so callers learn only true or
 * false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common.ProcessLauncher
{
    /// <summary>
    /// Starts a program. From the service (inUserSession) it starts it in the session of the user at
    /// the console, with that user's token and environment; otherwise as a child of this process.
    /// </summary>
    public class ProcessLauncher
    {
        private const string ClassName = nameof(ProcessLauncher);
        private const uint CREATE_NO_WINDOW = 0x08000000;
        /// <summary>
        /// Tells CreateProcessAsUser that the environment block is UTF-16, the form
        /// CreateEnvironmentBlock builds.
        /// </summary>
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        /// <summary>
        /// Asks for whatever access rights the caller may get on the duplicate token.
        /// </summary>
        private const uint MAXIMUM_ALLOWED = 0x02000000;
        private const int SecurityImpersonation = 2;
        /// <summary>
        /// The duplicate is requested as a primary token, the type CreateProcessAsUser takes.
        /// </summary>
        private const int TokenPrimary = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll")]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        public bool LaunchUserProcess(string appPath, string cmdLine, string workDir, bool visible, bool inUserSession)
        {
            // A null workDir becomes the folder of appPath, so C:\App\x.exe runs in C:\App.
            workDir = workDir ?? Path.GetDirectoryName(appPath);
            Logger.Instance.Info(ClassName, "LaunchUserProcess", $"{appPath} {cmdLine}, userSession={inUserSession}");
            try
            {
                if (!inUserSession)
                {
                    // UseShellExecute false lets CreateNoWindow apply; the child keeps this
                    // process's user, session and environment.
                    Process.Start(new ProcessStartInfo(appPath, cmdLine) { WorkingDirectory = workDir, UseShellExecute = false, CreateNoWindow = !visible });
                    return true;
                }
                return LaunchInConsoleSession(appPath, cmdLine, workDir, visible);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "LaunchUserProcess", e.Message);
                return false;
            }
        }

        private bool LaunchInConsoleSession(string appPath, string cmdLine, string workDir, bool visible)
        {
            IntPtr userToken = IntPtr.Zero, primaryToken = IntPtr.Zero, environment = IntPtr.Zero;
            try
            {
                // The calls run left to right and stop at the first failure, whose error code is
                // logged; tokens from earlier calls are still freed below. WTSQueryUserToken fails
                // when no user is logged on at the console or the caller lacks the Tcb privilege
                // that LocalSystem holds.
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out userToken)
                    || !DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken)
                    || !CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    Logger.Instance.Error(ClassName, "LaunchInConsoleSession", $"no user token, error={Marshal.GetLastWin32Error()}");
                    return false;
                }
                // winsta0\default is the interactive desktop, so the child's windows show on the
                // user's screen; cb carries the marshaled size of the structure.
                var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                // visible false gives 0x08000400; visible true gives 0x00000400.
                uint flags = CREATE_UNICODE_ENVIRONMENT | (visible ? 0 : CREATE_NO_WINDOW);
                // appPath is repeated in quotes as the first token of the command line, where the
                // child looks for its own path; quoting keeps a path with spaces as one token.
                if (!CreateProcessAsUser(primaryToken, appPath, $"\"{appPath}\" {cmdLine}", IntPtr.Zero, IntPtr.Zero, false, flags, environment, workDir, ref startupInfo, out PROCESS_INFORMATION processInfo))
                {
                    Logger.Instance.Error(ClassName, "LaunchInConsoleSession", $"CreateProcessAsUser error={Marshal.GetLastWin32Error()}");
                    return false;
                }
                // Nothing waits on the child, so both handles are closed at once; the child keeps
                // running.
                CloseHandle(processInfo.hThread);
                CloseHandle(processInfo.hProcess);
                return true;
            }
            finally
            {
                // Each release is guarded by a zero check, since calls that never ran leave their
                // handle at zero.
                if (environment != IntPtr.Zero)
                {
                    DestroyEnvironmentBlock(environment);
                }
                if (primaryToken != IntPtr.Zero)
                {
                    CloseHandle(primaryToken);
                }
                if (userToken != IntPtr.Zero)
                {
                    CloseHandle(userToken);
                }
            }
        }
    }
}
