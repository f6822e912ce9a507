// Stand-in for the Android platform: Android.Net (Uri) and Android.Net.Http (SSL error reports).
using System;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public static Uri FromFile(Java.IO.File file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            return new StringUri("file://" + file.AbsolutePath.Replace('\\', '/'));
        }

        sealed class StringUri : Uri
        {
            readonly string text;

            public StringUri(string text)
            {
                this.text = text;
            }

            public override string ToString() => text;
            public override bool Equals(object obj) => obj is StringUri o && o.text == text;
            public override int GetHashCode() => text.GetHashCode();
        }
    }
}

namespace Android.Net.Http
{
    public enum SslErrorType
    {
        Notyetvalid = 0,
        Expired = 1,
        Idmismatch = 2,
        Untrusted = 3,
    }

    /// <summary>A server certificate as the web view reports it.</summary>
    public class SslCertificate : Java.Lang.Object
    {
        readonly System.Security.Cryptography.X509Certificates.X509Certificate2 certificate;

        /// <summary>Stand-in constructor: wraps the certificate the connection presented (Android takes a java X509Certificate).</summary>
        public SslCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            this.certificate = certificate ?? throw new ArgumentNullException(nameof(certificate));
        }

        public string IssuedTo => certificate.Subject;
        public string IssuedBy => certificate.Issuer;

        /// <summary>As Android: the bundle holds the DER bytes under "x509-certificate".</summary>
        public static Android.OS.Bundle SaveState(SslCertificate certificate)
        {
            if (certificate == null) return null;
            var bundle = new Android.OS.Bundle();
            bundle.PutString("issued-to", certificate.IssuedTo);
            bundle.PutString("issued-by", certificate.IssuedBy);
            bundle.PutByteArray("x509-certificate", certificate.certificate.RawData);
            return bundle;
        }

        public override string ToString() => "Issued to: " + IssuedTo + ";\nIssued by: " + IssuedBy + ";\n";
    }

    public class SslError : Java.Lang.Object
    {
        public SslError(SslErrorType error, SslCertificate certificate, string url)
        {
            PrimaryError = error;
            Certificate = certificate;
            Url = url;
        }

        public SslErrorType PrimaryError { get; }
        public SslCertificate Certificate { get; }
        public string Url { get; }
    }
}

namespace Android.Net.Wifi
{
    /// <summary>The Wi-Fi service: reports the connection the device is configured with (AndroidStub.Device).</summary>
    public class WifiManager : Java.Lang.Object
    {
        internal WifiManager() { }

        public bool IsWifiEnabled => AndroidStub.Device.IsConnected;

        public WifiInfo ConnectionInfo => new WifiInfo(AndroidStub.Device.IpAddress, AndroidStub.Device.WifiName);
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(string ip, string ssid)
        {
            // As Android: IPv4 as an int with the first octet in the lowest byte; 0 when none.
            if (System.Net.IPAddress.TryParse(ip ?? "", out var address) && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                IpAddress = BitConverter.ToInt32(address.GetAddressBytes(), 0);
            SSID = ssid == null ? "<unknown ssid>" : "\"" + ssid + "\"";
        }

        public int IpAddress { get; }
        public string SSID { get; }
    }
}
