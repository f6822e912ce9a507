using Android.App;
using Android.Content;
using BraraNo.Shared.Model;

namespace BraraNo.Shared.Helpers
{
    public static class WifiHelper
    {
        /// <summary>
        /// The Wi-Fi the device is connected to, as Android's WifiManager reports it; null when
        /// Wi-Fi is off or not connected. UUID is the network name without Android's quotes.
        /// </summary>
        public static WifiInfo GetCurrentWifi()
        {
            var wifiManager = Application.Context?.GetSystemService(Context.WifiService) as Android.Net.Wifi.WifiManager;
            if (wifiManager == null || !wifiManager.IsWifiEnabled)
            {
                return null;
            }
            var connection = wifiManager.ConnectionInfo;
            if (connection == null || string.IsNullOrEmpty(connection.SSID) || connection.SSID == "<unknown ssid>")
            {
                return null;
            }
            return new WifiInfo
            {
                UUID = connection.SSID.Trim('"'),
                Enabled = true,
                Connected = true
            };
        }
    }
}
