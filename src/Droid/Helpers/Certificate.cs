using Android.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace BraraNo.Droid.Helpers
{
    /// <summary>
    /// The server certificate of a page with an SSL error, as .NET certificate for the key pinning
    /// check. Android keeps the DER bytes in the saved state under "x509-certificate"; without
    /// them X509Certificate stays null and the check fails.
    /// </summary>
    public class Certificate
    {
        public Certificate(string url, SslCertificate certificate)
        {
            var bytes = certificate == null ? null : SslCertificate.SaveState(certificate)?.GetByteArray("x509-certificate");
            if (bytes != null && bytes.Length > 0)
            {
                X509Certificate = X509CertificateLoader.LoadCertificate(bytes);
            }
        }

        public X509Certificate X509Certificate { get; }
    }
}
