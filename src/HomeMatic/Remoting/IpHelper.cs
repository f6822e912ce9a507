using Android.App;
using Android.Content;
using Android.Net.Wifi;

namespace HomeMatic.Remoting
{
    public static class IpHelper
    {
        /// <summary>
        /// The device's IPv4 address in the Wi-Fi network, e.g. "192.168.1.20". Android gives it
        /// as an int with the first octet in the lowest byte.
        /// </summary>
        public static string GetLocalIp()
        {
            var wifiManager = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
            int ip = wifiManager.ConnectionInfo.IpAddress;
            return string.Format("{0}.{1}.{2}.{3}", ip & 0xff, (ip >> 8) & 0xff, (ip >> 16) & 0xff, (ip >> 24) & 0xff);
        }
    }
}
