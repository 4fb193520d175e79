using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AViewer.Service.Data;

namespace CALRONOR.Tools.Cryptography
{
    /// <summary>
    /// The user's certificate: request, install and look-up in the current user's personal store.
    /// </summary>
    internal static class CAUtil
    {
        /// <summary>Key of the last request, joined to the issued certificate by <see cref="InstallCertificate"/>.</summary>
        private static RSA requestKey;

        /// <summary>A new RSA 2048 key and a PEM PKCS#10 request for it.</summary>
        internal static string CertificateRequestWithRSA()
        {
            requestKey = RSA.Create(2048);
            return new CertificateRequest("CN=" + AppData.AppCertificateName, requestKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSigningRequestPem();
        }

        /// <summary>Joins the requested key to the issued certificate (base64 PKCS#12) and stores the pair with the key persisted.</summary>
        internal static X509Certificate2 InstallCertificate(string pfx, string password)
        {
            using (X509Certificate2 issued = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(pfx), password))
            {
                using (X509Certificate2 joined = issued.CopyWithPrivateKey(requestKey))
                {
                    X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12(joined.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.PersistKeySet);
                    using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser, OpenFlags.ReadWrite))
                    {
                        store.Add(certificate);
                        return certificate;
                    }
                }
            }
        }

        /// <summary>The certificate with private key whose CN is certificateName and OU is chainId, or null.</summary>
        internal static X509Certificate2 GetCertificateFromStore(string chainId, string certificateName)
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser, OpenFlags.ReadOnly))
            {
                return store.Certificates.FirstOrDefault(c => c.HasPrivateKey && Has(c, "2.5.4.3", certificateName) && Has(c, "2.5.4.11", chainId));
            }
        }

        /// <summary>Removes the certificate from the store.</summary>
        internal static void Remove(X509Certificate2 certificate)
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser, OpenFlags.ReadWrite))
            {
                store.Remove(certificate);
            }
        }

        private static bool Has(X509Certificate2 certificate, string oid, string value) =>
            certificate.SubjectName.EnumerateRelativeDistinguishedNames().Any(n => !n.HasMultipleElements && n.GetSingleElementType().Value == oid && n.GetSingleElementValue() == value);
    }
}
