using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Checks the XML signature of a document with the certificate it carries, that certificate's
    /// chain, and its publisher against the one that signed this library.
    /// </summary>
    public class XMLFileValidator
    {
        public TrustStatus GetTrustStatus(XmlDocument document)
        {
            try
            {
                XmlNodeList nodes = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                // Both zero Signature elements and more than one count as NoSignature.
                if (nodes.Count != 1)
                {
                    return TrustStatus.NoSignature;
                }

                var signedXml = new SignedXml(document);
                signedXml.LoadXml((XmlElement)nodes[0]);
                // Only the first X509 certificate found in KeyInfo is used.
                X509Certificate2 cert = signedXml.KeyInfo.OfType<KeyInfoX509Data>()
                    .SelectMany(d => d.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
                if (cert == null)
                {
                    return TrustStatus.NoSignature;
                }
                // true checks only the signature value against this key; Verify below checks the
                // chain separately.
                if (!signedXml.CheckSignature(cert, true))
                {
                    return TrustStatus.UnknownError;
                }
                // Verify checks the certificate chain, and any chain failure is reported as
                // TestAuthority whatever its cause.
                if (!cert.Verify())
                {
                    return TrustStatus.TestAuthority;
                }
                return FileValidator.IsOwnPublisher(cert) ? TrustStatus.FileTrusted : TrustStatus.Valid;
            }
            catch (Exception)
            {
                return TrustStatus.UnknownError;
            }
        }
    }
}
