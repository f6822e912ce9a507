using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BraraNo.Shared.BL;
using BraraNo.Shared.Model;
using HomeMatic.Remoting;

namespace HomegearLib
{
    /// <summary>
    /// Finds the IP cameras in a /24 network: each address is checked (by ping or by connecting to
    /// the camera's web port), and those that answer the outdoor camera's system-info page are
    /// returned with what it reports.
    /// </summary>
    public static class PingNetworkDiscovery
    {
        /// <summary>
        /// Web port the cameras are asked on.
        /// </summary>
        public static int HttpPort { get; set; } = 80;

        public class NetworkDevice
        {
            public string Ip { get; set; }

            public DeviceInformation DeviceInfo { get; set; }
        }

        /// <summary>
        /// subnet: the first three parts of the network ("192.168.1"); empty means the network of
        /// the device's own address. usePing: check each address by ping instead of a connection
        /// to the web port. onlyCameras: return only the addresses that answer as an outdoor
        /// camera (a wrong default password counts as a camera too).
        /// </summary>
        public static async Task<IEnumerable<NetworkDevice>> GetNetworkDevicesAsync(string subnet, bool usePing, bool onlyCameras)
        {
            if (string.IsNullOrEmpty(subnet))
            {
                var ownIp = IpHelper.GetLocalIp();
                subnet = ownIp.Substring(0, ownIp.LastIndexOf('.'));
            }

            var limit = new SemaphoreSlim(32);
            var checks = Enumerable.Range(1, 254).Select(async host =>
            {
                await limit.WaitAsync();
                try
                {
                    return await CheckAsync($"{subnet}.{host}", usePing, onlyCameras);
                }
                finally
                {
                    limit.Release();
                }
            });

            var devices = await Task.WhenAll(checks);
            return devices.Where(d => d != null).ToList();
        }

        private static async Task<NetworkDevice> CheckAsync(string ip, bool usePing, bool onlyCameras)
        {
            try
            {
                if (!(usePing ? await PingAsync(ip) : await PortOpenAsync(ip)))
                {
                    return null;
                }

                var address = HttpPort == 80 ? ip : $"{ip}:{HttpPort}";
                DeviceInformation info = null;
                try
                {
                    info = await Camera.GetBewardOutdoorCameraInfo(address);
                }
                catch (Exception)
                {
                }

                var isCamera = info != null && (!info.LoginSuccess || !string.IsNullOrEmpty(info.SerialNo));
                if (onlyCameras && !isCamera)
                {
                    return null;
                }

                return new NetworkDevice() { Ip = ip, DeviceInfo = isCamera ? info : new DeviceInformation() { Ip = address, Name = "-" } };
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async Task<bool> PingAsync(string ip)
        {
            using (var ping = new Ping())
            {
                var reply = await ping.SendPingAsync(ip, 1000);
                return reply.Status == IPStatus.Success;
            }
        }

        private static async Task<bool> PortOpenAsync(string ip)
        {
            using (var client = new TcpClient())
            using (var timeout = new CancellationTokenSource(1000))
            {
                await client.ConnectAsync(ip, HttpPort, timeout.Token);
                return true;
            }
        }
    }
}
