/*
 * Holds the state kept for one camera connection: current and old login values, the device's
 * identity data, an integer handle, its Wi-Fi configuration and a privilege value. The static
 * helpers match on Device.Ip in both cases: one finds an already logged-in entry in a
 * caller-supplied list, and the other copies stored credentials from the camera repository onto an
 * entry. IsEasyCam and SupportPtz classify the camera from Device.ProductName. WifiInfo,
 * DeviceInformation and WifiConfigInformation are plain property bags with no behaviour.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using Homegear;
using BraraNo.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraraNo.Shared.Model
{
    public class DeviceAndHandle
    {
        public static List<DeviceAndHandle> PreviousDevices;
        /// <summary>
        /// Username, Password and OldPassword start as empty strings, while OldUsername starts as
        /// null, so checks on the old user name must handle null.
        /// </summary>
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string OldUsername { get; set; }
        public string OldPassword { get; set; } = "";
        public DeviceInformation Device { get; set; }
        public Int32 Handle { get; set; }
        public WifiConfigInformation WiFiConfig { get; set; }
        public Int32 UserPrivileg { get; set; }

        public bool IsOutdoorCam { get; set; }
        public bool IsCamConfigured { get; set; }

        /// <summary>
        /// Matches devices by Ip against deviceIp, and only those with LoginSuccess set. On no
        /// match it returns 0 and a new empty DeviceAndHandle, so the out value is never null.
        /// </summary>
        public static int TryGetGoodHandleForDevice(List<DeviceAndHandle> devices, string deviceIp,
                out DeviceAndHandle device)
        {
            // Assigned first so that every return path leaves the out parameter set, as C#
            // requires.
            device = new DeviceAndHandle();
            // Find returns the first match in list order, so if several logged-in entries share
            // one Ip, the earliest one wins.
            var d = devices.Find(x => x.Device?.Ip == deviceIp && EasyConvert.ToBool(x.Device?.LoginSuccess));
            if (d != null)
            {
                device = d;
                return d.Handle;
            }

            return 0;
        }

        /// <summary>
        /// Mutates and returns the same instance it was given. On the first repository Camera whose
        /// Ip equals device.Device.Ip, Username and Password are overwritten. With no match, a null
        /// result or any exception, the object comes back with its values unchanged; an exception
        /// is only written to the console.
        /// </summary>
        public static DeviceAndHandle TryGetDeviceCredentials(DeviceAndHandle device)
        {
            try
            {
                IEnumerable<Camera> allCams = CameraRepository.GetAll();
                if (allCams != null)
                {
                    Camera defCam = allCams.FirstOrDefault(x => x.Ip == device.Device.Ip);
                    if (defCam != null)
                    {
                        device.Username = defCam.Username;
                        device.Password = defCam.Password;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in TryGetDeviceCredentials: " + ex.Message);
            }

            return device;
        }

        public bool IsEasyCam()
        {
            var easyCams = new List<string>
            {
                "FC2501PA"
            };
            // Exact, case-sensitive match of ProductName against the single listed model name; a
            // null or empty name gives false.
            return !string.IsNullOrEmpty(this.Device.ProductName) && easyCams.Contains(this.Device.ProductName);
        }

        public bool SupportPtz
        {
            get
            {
                // True only when the model type resolved from ProductName is Indoor or Dom; any
                // other type gives false.
                var model = EasyCamModelTypes.TypeByModel(this.Device.ProductName);
                return model == EasyCamModelTypes.EasyCamModelType.Indoor ||
                       model == EasyCamModelTypes.EasyCamModelType.Dom;
            }
        }
    }

    public class WifiInfo
    {
        public int NetworkId { get; set; }
        public string UUID { get; set; }
        public string MAC { get; set; }
        public string Password { get; set; }
        public string Encryption { get; set; }
        public bool Enabled { get; set; }
        public bool Connected { get; set; }
    }

    public class DeviceInformation
    {
        public string Name { get; set; }
        public string ProductName { get; set; }
        public string SerialNo { get; set; }
        public string FirmwareVersion { get; set; }
        public string Ip { get; set; }
        public string Uid { get; set; }
        public short Port { get; set; }
        public bool LoginSuccess { get; set; }
    }

    public class WifiConfigInformation
    {
        public int IsEnable { get; set; }
        public int IsUseWifi { get; set; }
        public int IsConnected { get; set; }
        public string ConnectedAP { get; set; }
        public string Ssid { get; set; }
        public int EncryptType { get; set; }
        public string Psk { get; set; }
        public int AuthMode { get; set; }
        public int KeyFormat { get; set; }
        public int DefaultKey { get; set; }
        public string Key1 { get; set; }
        public string Key2 { get; set; }
        public string Key3 { get; set; }
        public string Key4 { get; set; }
        public int Key1Len { get; set; }
        public int Key2Len { get; set; }
        public int Key3Len { get; set; }
        public int Key4Len { get; set; }
    }
}
