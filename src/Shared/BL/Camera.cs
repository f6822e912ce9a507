/*
 * Holds a stored camera record plus static helpers that drive an outdoor camera through HTTP GET
 * requests to its CGI endpoints, with credentials in the query string. Each helper runs its
 * request inside Task.Run and parses the reply as newline-separated key=value rows, matching keys
 * by substring. GetOutdoorCams ties them together: it wraps every discovered device with preset
 * credentials and, for devices whose login succeeded, calls GetNetworkInformation to decide
 * whether the camera is already configured. Most helpers catch exceptions and report failure as
 * false or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.Model;
using HomegearLib;
using MarcelloDB.Attributes;

namespace BraraNo.Shared.BL
{
    public class Camera : EasyBaseClass, IMarcelloDbEntity
    {
        public const string Limiter = "EASY==CAMERA==EASY";

        /// <summary>
        /// The [ID] attribute marks this Guid as the key MarcelloDB stores and finds the record by.
        /// </summary>
        [ID] public Guid ID { get; set; }
        public String Name { get; set; }
        public String ProductName { get; set; }
        public String SerialNo { get; set; }
        public String Ip { get; set; }
        public String Uid { get; set; }
        public Int16 Port { get; set; }
        public int Handle { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public bool Loginsuccess { get; set; }
        public bool P2P { get; set; }
        public string Firmware { get; set; }

        /// <summary>
        /// Exact, case-sensitive match of ProductName against a one-entry model list; a null or
        /// empty ProductName gives false.
        /// </summary>
        public bool IsEasyCam()
        {
            List<string> models = new List<string>();
            models.Add("FC2501PA");

            return !string.IsNullOrEmpty(ProductName) && models.Contains(ProductName);
        }

        public bool IsOutdoorBewardCamera()
        {
            var models = new List<string> { "Hi3516a IP Camera" };
            return !string.IsNullOrEmpty(ProductName) && models.Contains(ProductName);
        }

        /// <summary>
        /// Returns true without any request when username and password are both unchanged, and also
        /// for a camera that is not an outdoor one, since only that branch contacts the device. For
        /// an outdoor camera the reply must trim to exactly OK; any other reply or any exception
        /// gives false.
        /// </summary>
        public static async Task<bool> SetPassword(string ipAddress, string currentUsername, string newUsername, string currentPassword, string newPassword, bool IsBewardOutdoorCam = false)
        {

            var result = await Task.Run(() =>
            {

                try
                {
                    if (currentUsername == newUsername && currentPassword == newPassword)
                        return true;

                    if (IsBewardOutdoorCam)
                    {
                        // Uri.EscapeDataString keeps characters such as & or = in a password from
                        // splitting the query into extra parameters.
                        string getRequest = $"http://{ipAddress}/cgi-bin/pwdgrp_cgi?action=update&user={Uri.EscapeDataString(currentUsername)}&pwd={Uri.EscapeDataString(currentPassword)}&username={Uri.EscapeDataString(newUsername)}&password={Uri.EscapeDataString(newPassword)}";
                        var response = EasyCrossHelper.HttpGetRequest(getRequest);

                        // Trimming lets a reply of OK followed by a line break count as success,
                        // while OK with other text around it fails.
                        if (EasyConvert.ToString(response?.Trim()) != "OK")
                        {
                            return false;
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    return false;
                }

            });

            return result;
        }

        /// <summary>
        /// Only outdoor cameras are queried; other cameras and any exception, such as a null reply
        /// reaching Split, give null, so callers must treat null as unknown.
        /// </summary>
        public static async Task<NetworkInformation> GetNetworkInformation(string ipAddress, string username, string password, bool IsBewardOutdoorCam = false)
        {

            var result = await Task.Run(() =>
            {

                try
                {


                    if (IsBewardOutdoorCam)
                    {
                        string getRequest = $"http://{ipAddress}/cgi-bin/network_cgi?action=get&user={Uri.EscapeDataString(username)}&pwd={Uri.EscapeDataString(password)}";
                        var response = EasyCrossHelper.HttpGetRequest(getRequest);


                        var result = new NetworkInformation();

                        // Rows split on line feed only; the Trim on each value drops a trailing
                        // carriage return.
                        var rows = response.Split(new string[] { "\n" }, StringSplitOptions.None);
                        foreach (var row in rows)
                        {
                            // The value is the text between the first and second '='. Keys are
                            // matched with Contains and every test runs, so a row whose text holds
                            // several key names sets several fields, and a later matching row
                            // overwrites an earlier one.
                            if (row.Contains("=") && row.Split('=').Length > 1)
                            {
                                // ToUpper makes the test case-insensitive: dhcp gives true, none
                                // or any other value gives false.
                                if (row.Contains("BootProto"))
                                    result.DHCPEnabled = row.Split('=')[1].Trim().ToUpper() == "DHCP";

                                if (row.Contains("IPAddress"))
                                    result.IP = row.Split('=')[1].Trim();

                                if (row.Contains("SubnetMask"))
                                    result.SubnetMask = row.Split('=')[1].Trim();

                                if (row.Contains("DefaultRouter"))
                                    result.DefaultRouter = row.Split('=')[1].Trim();

                                if (row.Contains("MACAddress"))
                                    result.MAC = row.Split('=')[1].Trim();

                                if (row.Contains("DNSServer1"))
                                    result.DNSServer1 = row.Split('=')[1].Trim();

                                if (row.Contains("DNSServer2"))
                                    result.DNSServer2 = row.Split('=')[1].Trim();

                                // DataPort keeps its default of 5000 when no such row appears.
                                if (row.Contains("DataPort"))
                                    result.DataPort = EasyConvert.ToInt32(row.Split('=')[1].Trim());

                            }
                        }
                        return result;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }

            });

            return result;
        }

        /// <summary>
        /// With DHCPEnabled false it returns true at once without contacting the camera; otherwise
        /// it writes the settings to an outdoor camera and returns false for any other camera.
        /// </summary>
        public static async Task<bool> SetNetworkInformation(string ipAddress, NetworkInformation networkInfo, string username, string password, bool IsBewardOutdoorCam = false)
        {

            var result = await Task.Run(() =>
            {

                try
                {
                    if (networkInfo.DHCPEnabled == false)
                        return true;

                    if (IsBewardOutdoorCam)
                    {
                        string getRequest = "";
                        // This request sets BootProto=none with IP, mask, router and first DNS
                        // server from networkInfo; the second DNS server is a fixed value, not
                        // networkInfo.DNSServer2.
                        if (networkInfo.DHCPEnabled)
                            getRequest = $"http://{ipAddress}/cgi-bin/network_cgi?action=set&user={Uri.EscapeDataString(username)}&pwd={Uri.EscapeDataString(password)}&BootProto=none&IPAddress={networkInfo.IP}&SubnetMask={networkInfo.SubnetMask}&DefaultRouter={networkInfo.DefaultRouter}&DNSServer1={networkInfo.DNSServer1}&DNSServer2=8.8.8.8";
                        else
                            getRequest = $"http://{ipAddress}/cgi-bin/network_cgi?action=set&user={Uri.EscapeDataString(username)}&pwd={Uri.EscapeDataString(password)}&BootProto=dhcp";

                        var response = EasyCrossHelper.HttpGetRequest(getRequest);

                        // A substring test, so OK anywhere in the reply counts, as does Param not
                        // change. A null reply throws here and ends as false.
                        return response.Contains("OK") || response.Contains("Param not change");
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    return false;
                }

            });

            return result;
        }

        /// <summary>
        /// Replaces cam.Device with freshly read information using cam's credentials and returns
        /// the same object; exceptions are not caught here and surface through the task.
        /// </summary>
        public static async Task<DeviceAndHandle> OutdoorCamLogin(DeviceAndHandle cam)
        {
            var result = await Task.Run(async () =>
            {
                cam.Device = await Camera.GetBewardOutdoorCameraInfo(cam.Device.Ip, cam.Username, cam.Password);
                return cam;
            });

            return result;
        }

        /// <summary>
        /// Success means a HostName row was parsed, since GetBewardOutdoorCameraInfo leaves Name at
        /// '-' otherwise.
        /// </summary>
        public static async Task<bool> CheckBewardOutdoorCamLogin(Camera cam)
        {
            var result = await Task.Run(async () =>
            {
                var deviceInfo = await Camera.GetBewardOutdoorCameraInfo(cam.Ip, cam.Username, cam.Password);
                return EasyConvert.ToString(deviceInfo?.Name) != "-";
            });

            return result;
        }

        /// <summary>
        /// LoginSuccess is true whenever the reply lacks the text User or Password error, compared
        /// ignoring case. Port is always 80, and a null reply throws because nothing here catches.
        /// </summary>
        public static async Task<DeviceInformation> GetBewardOutdoorCameraInfo(string ipAddress, string username = "admin", string password = "password")
        {
            var result = await Task.Run(() =>
            {
                string getRequest = $"http://{ipAddress}/cgi-bin/systeminfo_cgi?user={Uri.EscapeDataString(username)}&pwd={Uri.EscapeDataString(password)}";
                var response = EasyCrossHelper.HttpGetRequest(getRequest, 2000);
                bool loginSuccess = response.Contains("User or Password error", StringComparison.OrdinalIgnoreCase) == false;
                // Name starts as the marker '-' that CheckBewardOutdoorCamLogin tests; the other
                // text fields start empty, not null.
                var result = new DeviceInformation()
                {
                    Ip = ipAddress,
                    Port = 80,
                    Name = "-",
                    FirmwareVersion = "",
                    ProductName = "",
                    SerialNo = "",
                    Uid = "",
                    LoginSuccess = loginSuccess
                };


                var rows = response.Split(new string[] { "\n" }, StringSplitOptions.None);
                foreach (var row in rows)
                {
                    if (row.Contains("=") && row.Split('=').Length > 1)
                    {
                        if (row.Contains("HostName"))
                            result.Name = row.Split('=')[1].Trim();

                        if (row.Contains("DeviceID"))
                        {
                            result.SerialNo = row.Split('=')[1].Trim();
                            result.Uid = result.SerialNo;
                        }

                        if (row.Contains("SoftwareVersion"))
                            result.FirmwareVersion = row.Split('=')[1].Trim();

                        if (row.Contains("HardwareVersion"))
                            result.ProductName = row.Split('=')[1].Trim();

                    }
                }
                return result;
            });

            return result;
        }


        /// <summary>
        /// Maps ProductName through Homegear.EasyCamModelTypes.TypeByModel; only the Indoor and Dom
        /// types give true.
        /// </summary>
        public bool SupportPtz
        {
            get
            {
                var type = Homegear.EasyCamModelTypes.TypeByModel(ProductName);
                return type == Homegear.EasyCamModelTypes.EasyCamModelType.Indoor
                    || type == Homegear.EasyCamModelTypes.EasyCamModelType.Dom;
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when discovery finds nothing or any step throws;
        /// otherwise one entry per discovered device, each marked IsOutdoorCam with the same preset
        /// credentials.
        /// </summary>
        public static async Task<List<DeviceAndHandle>> GetOutdoorCams()
        {
            var result = await Task.Run(async () =>
            {
                try
                {
                    List<DeviceAndHandle> outdoorCamsToReturn = new List<DeviceAndHandle>();

                    var networkDevices = await PingNetworkDiscovery.GetNetworkDevicesAsync("", false, true);
                    if (networkDevices == null || !networkDevices.Any())
                        return null;

                    foreach (var networkDevice in networkDevices)
                    {
                        var camera = new DeviceAndHandle()
                        {
                            Device = networkDevice.DeviceInfo,
                            Username = "admin",
                            Password = "password",
                            IsOutdoorCam = true
                        };
                        // The null-conditional chain lets an entry without device information
                        // reach ToBool instead of throwing; entries skipped here keep
                        // IsCamConfigured at its default.
                        if (EasyConvert.ToBool(camera?.Device?.LoginSuccess))
                        {
                            var netInfo = await GetNetworkInformation(camera.Device.Ip, camera.Username, camera.Password, true);
                            // For example a reply with BootProto=none gives DHCPEnabled false and
                            // so IsCamConfigured true, while BootProto=dhcp or a null result gives
                            // false.
                            camera.IsCamConfigured = netInfo != null && !netInfo.DHCPEnabled;
                        }
                        outdoorCamsToReturn.Add(camera);
                    }
                    return outdoorCamsToReturn;
                }
                catch (Exception ex)
                {
                    return null;
                }
            });

            return result;
        }

        public class NetworkInformation
        {
            public bool DHCPEnabled { get; set; }
            public string IP { get; set; }
            public string SubnetMask { get; set; }

            public string DefaultRouter { get; set; }

            public string MAC { get; set; }

            public string DNSServer1 { get; set; }
            public string DNSServer2 { get; set; }
            public int DataPort { get; set; } = 5000;

        }

    }
}
