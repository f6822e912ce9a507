using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace BraraNo.Shared.Services
{
    /// <summary>
    /// Public key pinning: a server certificate the system does not trust is still accepted when
    /// the SHA-256 hash (Base64) of its public key (SubjectPublicKeyInfo) is one of the hashes the
    /// key pinning server handed out.
    /// </summary>
    public static class ServicePointConfiguration
    {
        static readonly object _lock = new object();
        static HashSet<string> _validHashes = new HashSet<string>();

#pragma warning disable SYSLIB0014 // HttpWebRequest (start packages) still reads ServicePointManager
        public static void SetUp()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
        }
#pragma warning restore SYSLIB0014

        /// <summary>
        /// Handler for the app's own HttpClient calls, with the same certificate check.
        /// </summary>
        internal static HttpClientHandler CreateHandler()
        {
            return new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = ValidateServerCertificate
            };
        }

        static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None || ValidatePublicKeyPinningHash(certificate);
        }

        /// <summary>
        /// Replaces the known hashes with the server's list. Throws when the server cannot be
        /// reached; the known hashes are kept then.
        /// </summary>
        public static async Task GetValidHashesFromKeyPinningServer()
        {
            var hashes = await EasyPushServerApi.GetKeyPinningHashesAsync();
            lock (_lock)
            {
                _validHashes = new HashSet<string>(hashes);
            }
        }

        public static bool ValidatePublicKeyPinningHash(X509Certificate certificate)
        {
            if (certificate == null)
                return false;

            try
            {
                using (var x509 = X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()))
                {
                    var hash = Convert.ToBase64String(SHA256.HashData(x509.PublicKey.ExportSubjectPublicKeyInfo()));
                    lock (_lock)
                    {
                        return _validHashes.Contains(hash);
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
