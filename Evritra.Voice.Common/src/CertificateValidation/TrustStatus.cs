namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Result of a signature check. FileTrusted (also named Trusted, TrustedPublisher, Success and
    /// Default by its callers) is a valid signature by the program's own publisher; Valid (also
    /// CaseNotEnforced) is a valid signature by another publisher. Every other value is not trusted.
    /// </summary>
    public enum TrustStatus
    {
        UnknownError = 0,
        DataFileNotExist,
        NoSignature,
        TestAuthority,
        FileTrusted,
        Trusted = FileTrusted,
        TrustedPublisher = FileTrusted,
        Success = FileTrusted,
        Default = FileTrusted,
        Valid,
        CaseNotEnforced = Valid,
    }
}
