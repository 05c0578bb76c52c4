using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Checks a file's Authenticode signature with Windows (WinVerifyTrust) and compares its signer
    /// with the publisher that signed this library. Where Windows cannot answer (no wintrust, an
    /// error), the file is not trusted.
    /// </summary>
    public static class FileValidator
    {
        /// <summary>
        /// WinVerifyTrust returns an HRESULT as int, and VerifyFile casts it to uint, so these
        /// codes, which are negative as int, match as written here.
        /// </summary>
        private const uint TRUST_E_NOSIGNATURE = 0x800B0100;
        private const uint TRUST_E_SUBJECT_FORM_UNKNOWN = 0x800B0003;
        private const uint CERT_E_UNTRUSTEDROOT = 0x800B0109;
        private const uint CERT_E_CHAINING = 0x800B010A;
        private const uint CERT_E_UNTRUSTEDTESTROOT = 0x800B010D;
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// A missing or empty path gives DataFileNotExist before wintrust is called. Any exception,
        /// including a missing wintrust.dll, gives UnknownError, so this check never throws.
        /// </summary>
        public static TrustStatus GetTrustStatus(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return TrustStatus.DataFileNotExist;
            }

            try
            {
                switch (VerifyFile(path))
                {
                    case 0:
                        // 0 means Windows accepted the signature and its chain. Only then is the
                        // signer compared, and a good signature from another publisher gives
                        // Valid, not FileTrusted.
                        return IsOwnPublisher(X509Certificate.CreateFromSignedFile(path)) ? TrustStatus.FileTrusted : TrustStatus.Valid;
                    case TRUST_E_NOSIGNATURE:
                    case TRUST_E_SUBJECT_FORM_UNKNOWN:
                        return TrustStatus.NoSignature;
                    // These three codes mean the signature verifies but its chain does not end at
                    // a trusted root.
                    case CERT_E_UNTRUSTEDROOT:
                    case CERT_E_CHAINING:
                    case CERT_E_UNTRUSTEDTESTROOT:
                        return TrustStatus.TestAuthority;
                    default:
                        return TrustStatus.UnknownError;
                }
            }
            catch (Exception)
            {
                return TrustStatus.UnknownError;
            }
        }

        /// <summary>
        /// True when cert names the same publisher as the signature of this library; an unsigned
        /// library has no publisher, so nothing is its own.
        /// </summary>
        internal static bool IsOwnPublisher(X509Certificate cert)
        {
            X509Certificate own = OwnPublisher.Value;
            // Publishers match on Subject and Issuer text alone. A null on either side, including
            // the null from an unsigned library, never matches.
            return cert != null && own != null && cert.Subject == own.Subject && cert.Issuer == own.Issuer;
        }

        /// <summary>
        /// The signer of this library, read once: every file of a start is compared with it.
        /// </summary>
        private static readonly Lazy<X509Certificate> OwnPublisher = new Lazy<X509Certificate>(() =>
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(typeof(FileValidator).Assembly.Location);
            }
            catch (Exception)
            {
                return null;
            }
        });

        private static uint VerifyFile(string path)
        {
            var fileInfo = new WINTRUST_FILE_INFO
            {
                cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                pcwszFilePath = path,
            };
            // Both blocks are unmanaged because WINTRUST_DATA holds a raw pointer to the file
            // info. They are freed only after WinVerifyTrust has returned.
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                var data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = 2,          // WTD_UI_NONE
                    fdwRevocationChecks = 0, // WTD_REVOKE_NONE
                    dwUnionChoice = 1,       // WTD_CHOICE_FILE
                    pFile = pFile,
                    dwStateAction = 0,
                };
                Marshal.StructureToPtr(data, pData, false);
                Guid action = WINTRUST_ACTION_GENERIC_VERIFY_V2;
                // new IntPtr(-1) is INVALID_HANDLE_VALUE, which tells WinVerifyTrust there is no
                // interactive user.
                return (uint)WinVerifyTrust(new IntPtr(-1), ref action, pData);
            }
            finally
            {
                Marshal.FreeHGlobal(pData);
                Marshal.FreeHGlobal(pFile);
            }
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, IntPtr pWVTData);

        /// <summary>
        /// Field order and types must match the native structure, and cbStruct carries the size the
        /// native side checks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }
    }
}
