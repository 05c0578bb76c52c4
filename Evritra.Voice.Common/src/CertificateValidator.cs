/*
 * Decides whether a file, or the program behind a named pipe client, is trusted. It hands the file
 * path to Evritra.CertificateValidation and accepts only a FileTrusted status. The pipe and
 * ClientContext overloads turn the pipe handle into the client's process id through kernel32, then
 * into that process's main module path, and pass the path to the string overload. Any failure
 * along that path yields a null path and so false. Separate helpers compare a file's SHA-256
 * against an expected hex string and check the trust status of XML held in memory. One shared
 * instance is created lazily.
 */
using Evritra.CertificateValidation;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml;


namespace Evritra.Voice.Common
{
    public class CertificateValidator
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static CertificateValidator _sInstance;
        private static readonly string ClassName = "CertificateValidator";
        private static readonly object _sLock = new object();
        private CertificateValidator()
        {
        }
        public static CertificateValidator Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        // Double-checked locking: the outer test skips the lock once the instance
                        // exists, and this inner test stops two threads that both saw null from
                        // each creating an instance.
                        if (_sInstance == null)
                        {
                            _sInstance = new CertificateValidator();
                        }
                    }
                }

                return _sInstance;
            }
        }
        /// <summary>
        /// Returns true only when the file exists and the validator reports FileTrusted; every
        /// other status, and any exception thrown by the validator, gives false and is logged.
        /// </summary>
        public bool CertificateValidate(string fileName)
        {
            Logger.Instance.Info(ClassName, "CertificateValidate", "fileName={0}", fileName);
            // The pipe overloads pass null here when the client's path could not be found, so that
            // case also ends as false.
            if (string.IsNullOrEmpty(fileName))
            {
                Logger.Instance.Info(ClassName, "CertificateValidate", "Result=false, fileName is null");
                return false;
            }

            if (!File.Exists(fileName))
            {
                Logger.Instance.Info(ClassName, "CertificateValidate", "Result=false, file does not exist.");
                return false;
            }
            try
            {
                TrustStatus validate_result = TrustStatus.DataFileNotExist;

                validate_result = Evritra.CertificateValidation.FileValidator.GetTrustStatus(fileName);
                if (validate_result != TrustStatus.FileTrusted)
                {
                    Logger.Instance.Info(ClassName, "CertificateValidate", "Result=false. TrustStatus={0}, filaName={1}", validate_result.ToString(), fileName);
                    return false;
                }
                Logger.Instance.Info(ClassName, "CertificateValidate", "Result=true(FileTrusted). filaName={0}", fileName);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "CertificateValidate", "Exception={0}", ex.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Trusts a pipe peer by the executable that opened it: the client process id is looked up
        /// from the server end's handle, and that process's main module path is then checked like
        /// any file.
        /// </summary>
        public bool CertificateValidate(NamedPipeServerStream pipe)
        {
            if (pipe == null)
            {
                Logger.Instance.Info(ClassName, "CertificateValidate", "Result=false, as input param is null");
                return false;
            }

            try
            {
                string client_path = GetNamedPipeClientInfo(pipe);
                return CertificateValidate(client_path);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "CertificateValidate", "Result=false, Exception={0}", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Works like the pipe overload but takes the pipe from ctx.Client; a null context or a
        /// null client ends as false before any lookup.
        /// </summary>
        public bool CertificateValidate(ClientContext ctx)
        {
            if (ctx == null)
            {
                Logger.Instance.Info(ClassName, "CertificateValidate", "Result=false, as ctx is null");
                return false;
            }
            if (ctx.Client == null)
            {
                Logger.Instance.Info(ClassName, "CertificateValidate", "Result=false, as ctx.Client is null");
                return false;
            }

            try
            {
                string client_path = GetNamedPipeClientInfo(ctx);
                return CertificateValidate(client_path);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "CertificateValidate", "Result=false, Exception={0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// https://stackoverflow.com/questions/2806537/getting-process-owning-a-named-pipe
        /// NamedPipeServerStream does not have an OwningProcess method
        /// https://stackoverflow.com/questions/17305980/ipc-named-pipes-duplex
        /// https://stackoverflow.com/questions/16240141/peeknamedpipe-access-violation-exception
        /// P/invoke "GetNamedPipeClientProcessId"
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private string GetNamedPipeClientInfo(ClientContext ctx)
        {
            if (ctx == null)
            {
                Logger.Instance.Info(ClassName, "GetNamedPipeClientInfo", "Result=null, as ctx is null");
                return null;
            }

            if (ctx.Client == null)
            {
                Logger.Instance.Info(ClassName, "GetNamedPipeClientInfo", "Result=null, as ctx.Client is null");
                return null;
            }

            // Stays null unless the kernel32 call succeeds and the process's main module path can
            // be read; reading MainModule can throw, for example when access to the process is
            // denied, and the catch then leaves null.
            string clientFilename = null;
            try
            {
                ctx.Client.SafePipeHandle.DangerousGetHandle();
                // The call takes the raw handle of the server end and returns false on failure, in
                // which case no process is looked up and the result stays null.
                if (GetNamedPipeClientProcessId(ctx.Client.SafePipeHandle.DangerousGetHandle(), out int clientProcessId))
                {
                    Process process = Process.GetProcessById(clientProcessId);
                    if (process != null)
                        clientFilename = process.MainModule.FileName;
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetNamedPipeClientInfo", "Exception={0}", ex.Message);
                clientFilename = null;
            }
            Logger.Instance.Info(ClassName, "GetNamedPipeClientInfo", "NamedPipeClient's FileName={0}", clientFilename);
            return clientFilename;
        }


        /// <summary>
        /// Compares the file's SHA-256 with hash without regard to case, so lower- and upper-case
        /// hex both match; a missing file, or a read failure that makes GetFileHash return null,
        /// gives false.
        /// </summary>
        public bool CheckFileHash(string filePath, string hash)
        {
            if (!File.Exists(filePath)) return false;

            var calHash = GetFileHash(filePath);

            return calHash?.Equals(hash, StringComparison.InvariantCultureIgnoreCase) ?? false;
        }
        /// <summary>
        /// This function is mainly used for user to select 3rd/local customer terms data for sending and transcribing.
        /// We need to sign on the .DAT file after being updated by 3rd party, and main module need to verify .DAT data trust status by CertValidation dll.
        /// </summary>
        /// <param name="xmlContent"></param>
        /// <returns></returns>
        public bool IsXmlStringTrusted(string xmlContent)
        {
            try
            {
                // Empty or null content is rejected before parsing; parse errors and validator
                // exceptions all land in the catch below and give false.
                if (string.IsNullOrEmpty(xmlContent))
                {
                    Logger.Instance.Info(ClassName, "IsXmlStringTrusted", $"empty xmlContent for Validation, retruning false");
                    return false;
                }
                else
                {
                    // Whitespace is kept exactly as given so the validator sees the content
                    // unchanged, and with no resolver the parser fetches no external DTDs or
                    // entities while loading.
                    XmlDocument signXml = new XmlDocument()
                    {
                        PreserveWhitespace = true,
                        XmlResolver = null,
                    };
                    signXml.LoadXml(xmlContent);
                    TrustStatus trustStatus = new XMLFileValidator().GetTrustStatus(signXml);
                    Logger.Instance.Info(ClassName, "IsXmlStringTrusted", $"fileTrust status to {xmlContent.Substring(0, 15)}:{trustStatus}");
                    // Only FileTrusted counts as trusted; every other status returns false.
                    return trustStatus == TrustStatus.FileTrusted;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "IsXmlStringTrusted", $"Exception=" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Performs the same lookup as the ClientContext version, but works directly on the server
        /// stream.
        /// </summary>
        private string GetNamedPipeClientInfo(NamedPipeServerStream pipe)
        {
            if (pipe == null)
            {
                Logger.Instance.Info(ClassName, "GetNamedPipeClientInfo", "Result=null, as input param is null");
                return null;
            }

            string clientFilename = null;
            try
            {
                pipe.SafePipeHandle.DangerousGetHandle();
                if (GetNamedPipeClientProcessId(pipe.SafePipeHandle.DangerousGetHandle(), out int clientProcessId))
                {
                    Process process = Process.GetProcessById(clientProcessId);
                    if (process != null)
                        clientFilename = process.MainModule.FileName;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetNamedPipeClientInfo", "Exception={0}", ex.Message);
                clientFilename = null;
            }
            Logger.Instance.Info(ClassName, "GetNamedPipeClientInfo", "NamedPipeClient's FileName={0}", clientFilename);
            return clientFilename;
        }

        /// <summary>
        /// Hashes the file as a stream and formats the digest as uppercase hex with the dashes
        /// removed. For example, bytes 0xAB and 0x01 become "AB-01" and then "AB01", and a full
        /// digest is 64 characters. Open or read errors are logged and give null.
        /// </summary>
        private string GetFileHash(string filePath)
        {
            try
            {
                using (var sha256 = SHA256.Create())
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        var hash = sha256.ComputeHash(stream);
                        return BitConverter.ToString(hash).Replace("-", String.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetFileHash", "Exception=" + ex.Message);
            }

            return null;
        }
        
        /// <summary>
        /// Loaded only from the system directory; SetLastError keeps the Win32 error code available
        /// through Marshal.GetLastWin32Error after a false return.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetNamedPipeClientProcessId(IntPtr Pipe, out int clientProcessId);
    }


}
