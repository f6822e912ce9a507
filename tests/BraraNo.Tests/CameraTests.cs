using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BraraNo.Servers;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using BraraNo.Shared.Model;
using HomegearLib;
using Xunit;
using static BraraNo.Tests.TestSupport;

namespace BraraNo.Tests
{
    public class CameraTests : IDisposable
    {
        readonly string _dir = TempDir("CameraTests");
        /// <summary>
        /// A free port for each instance, so servers from different tests never share a port.
        /// </summary>
        readonly int _port = FreePort();
        readonly CameraServer _camera;
        // The camera's address as the app keeps it: an IP, here with the stand-in's port.
        readonly string _ip;

        public CameraTests()
        {
            // The folder is created before UseDataFolder points the shared data at it.
            Directory.CreateDirectory(_dir);
            UseDataFolder(_dir);
            _camera = new CameraServer(_port, Data);
            // The app keeps a camera address as an IP, here with the port added.
            _ip = $"127.0.0.1:{_port}";
        }

        public void Dispose() => _camera.Dispose();

        [Fact]
        public async Task Info_with_the_right_password_logs_in_and_a_wrong_one_gives_no_name()
        {
            // With the right credentials the test expects the serial number and the UID to carry
            // the same value.
            var info = await Camera.GetBewardOutdoorCameraInfo(_ip, "admin", "password");
            Assert.Equal((true, "Haustür", "BW-0815-4711", "BW-0815-4711", "1.4.2", "Hi3516a IP Camera"),
                (info.LoginSuccess, info.Name, info.SerialNo, info.Uid, info.FirmwareVersion, info.ProductName));
            Assert.True(await Camera.CheckBewardOutdoorCamLogin(new Camera { Ip = _ip, Username = "admin", Password = "password" }));

            // A wrong password is expected to give LoginSuccess false and "-" in place of the
            // camera name.
            var cam = await Camera.OutdoorCamLogin(new DeviceAndHandle { Device = new DeviceInformation { Ip = _ip }, Username = "admin", Password = "falsch" });
            Assert.Equal((false, "-"), (cam.Device.LoginSuccess, cam.Device.Name));
            Assert.False(await Camera.CheckBewardOutdoorCamLogin(new Camera { Ip = _ip, Username = "admin", Password = "falsch" }));
        }

        [Fact]
        public async Task Network_settings_are_read_and_a_dhcp_camera_is_switched_to_static()
        {
            var net = await Camera.GetNetworkInformation(_ip, "admin", "password", true);
            Assert.Equal((true, "127.0.0.1", "255.0.0.0", "127.0.0.1", "00:1A:2B:3C:4D:5E", "127.0.0.1", "", 5000),
                (net.DHCPEnabled, net.IP, net.SubnetMask, net.DefaultRouter, net.MAC, net.DNSServer1, net.DNSServer2, net.DataPort));

            // The settings just read are sent back unchanged.
            Assert.True(await Camera.SetNetworkInformation(_ip, net, "admin", "password", true));

            var after = await Camera.GetNetworkInformation(_ip, "admin", "password", true);
            Assert.Equal((false, "127.0.0.1", "8.8.8.8"), (after.DHCPEnabled, after.IP, after.DNSServer2));
        }

        [Fact]
        public async Task Password_change_is_accepted_and_the_old_password_then_fails()
        {
            // The first call sets the password to its current value. The second one really changes
            // it.
            Assert.True(await Camera.SetPassword(_ip, "admin", "admin", "password", "password", true));
            Assert.True(await Camera.SetPassword(_ip, "admin", "admin", "password", "geheim1", true));

            Assert.False((await Camera.GetBewardOutdoorCameraInfo(_ip, "admin", "password")).LoginSuccess);
            Assert.True((await Camera.GetBewardOutdoorCameraInfo(_ip, "admin", "geheim1")).LoginSuccess);
            // Giving the old password, which is no longer valid, must make the change fail.
            Assert.False(await Camera.SetPassword(_ip, "admin", "admin", "password", "anders", true));

            // &, # and + reach the camera as typed.
            Assert.True(await Camera.SetPassword(_ip, "admin", "admin", "geheim1", "a&b#c+d", true));
            // "a" is what would be left if the '&' ended the value in the request, so this login
            // must fail.
            Assert.False((await Camera.GetBewardOutdoorCameraInfo(_ip, "admin", "a")).LoginSuccess);
            Assert.True((await Camera.GetBewardOutdoorCameraInfo(_ip, "admin", "a&b#c+d")).LoginSuccess);
        }

        [Fact]
        public async Task Discovery_on_the_loopback_subnet_finds_the_camera_and_sees_its_static_network()
        {
            // The camera is switched to static first, so discovery below should report it as
            // configured.
            var net = await Camera.GetNetworkInformation(_ip, "admin", "password", true);
            Assert.True(await Camera.SetNetworkInformation(_ip, net, "admin", "password", true));
            // HttpPort is static and applies to every test, so it is put back to 80 in finally.
            PingNetworkDiscovery.HttpPort = _port;
            try
            {
                // Exactly one camera is expected on the loopback subnet, logged in with
                // admin/password.
                var cam = Assert.Single(await Camera.GetOutdoorCams());
                Assert.Equal((_ip, "Haustür", true, "admin", "password", true, true),
                    (cam.Device.Ip, cam.Device.Name, cam.Device.LoginSuccess, cam.Username, cam.Password, cam.IsOutdoorCam, cam.IsCamConfigured));
            }
            finally
            {
                PingNetworkDiscovery.HttpPort = 80;
            }
        }

        [Fact]
        public void Stored_credentials_are_found_by_ip()
        {
            // A stored camera for _ip with credentials that differ from the ones passed below.
            CameraRepository.Save(new Camera { ID = Guid.NewGuid(), Ip = _ip, Username = "hausmeister", Password = "geheim" });

            var known = DeviceAndHandle.TryGetDeviceCredentials(new DeviceAndHandle { Device = new DeviceInformation { Ip = _ip }, Username = "admin", Password = "password" });
            var other = DeviceAndHandle.TryGetDeviceCredentials(new DeviceAndHandle { Device = new DeviceInformation { Ip = "127.0.0.9" }, Username = "admin", Password = "password" });

            Assert.Equal(("hausmeister", "geheim"), (known.Username, known.Password));
            Assert.Equal(("admin", "password"), (other.Username, other.Password));
        }

        [Fact]
        public async Task Info_lines_are_read_by_key_and_trimmed_and_without_host_name_the_login_check_fails()
        {
            // A separate data folder whose camera.json pads DeviceID and HardwareVersion with
            // spaces and has no host-name entry.
            var data = Path.Combine(_dir, "kamera");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "camera.json"), @"{ ""user"": ""admin"", ""password"": ""password"",
  ""systeminfo"": { ""Model"": ""x"", ""DeviceID"": ""  BW-1  "", ""HardwareVersion"": "" FC2501PA "" }, ""network"": {} }");
            var port = FreePort();
            // A second server on its own port, stopped by using when the test ends.
            using var camera = new CameraServer(port, data);

            var info = await Camera.GetBewardOutdoorCameraInfo($"127.0.0.1:{port}", "admin", "password");

            // The values are expected trimmed. The product name comes from HardwareVersion, the
            // name falls back to "-" and the firmware is empty.
            Assert.Equal((true, "-", "BW-1", "", "FC2501PA"), (info.LoginSuccess, info.Name, info.SerialNo, info.FirmwareVersion, info.ProductName));
            // The login check fails even with the right credentials when the camera reports no
            // host name.
            Assert.False(await Camera.CheckBewardOutdoorCamLogin(new Camera { Ip = $"127.0.0.1:{port}", Username = "admin", Password = "password" }));
        }

        [Fact]
        public void Model_rules_tell_easy_outdoor_and_ptz_cameras_and_pick_a_logged_in_handle()
        {
            // The indoor model name as the camera reports it (trimmed) counts for both classes.
            Assert.True(new Camera { ProductName = "FC2501PA" }.IsEasyCam());
            Assert.True(new DeviceAndHandle { Device = new DeviceInformation { ProductName = "FC2501PA" } }.IsEasyCam());
            // The model name is matched case-sensitively, so "fc2501pa" is not an easy cam.
            Assert.False(new Camera { ProductName = "fc2501pa" }.IsEasyCam());
            Assert.True(new Camera { ProductName = "Hi3516a IP Camera" }.IsOutdoorBewardCamera());
            Assert.False(new Camera { ProductName = "FC2501PA" }.IsOutdoorBewardCamera());

            Assert.True(new Camera { ProductName = "FC2501PA" }.SupportPtz);
            // PTZ support is expected for the indoor model and for "Dome 200", but not for the
            // outdoor model.
            Assert.True(new DeviceAndHandle { Device = new DeviceInformation { ProductName = "Dome 200" } }.SupportPtz);
            Assert.False(new Camera { ProductName = "Hi3516a IP Camera" }.SupportPtz);

            var devices = new List<DeviceAndHandle>
            {
                new DeviceAndHandle { Handle = 1, Device = new DeviceInformation { Ip = "127.0.0.5" } },
                new DeviceAndHandle { Handle = 2, Device = new DeviceInformation { Ip = "127.0.0.5", LoginSuccess = true } },
            };
            // Both entries have the same IP, but handle 2 is chosen because its device is logged
            // in, although it comes second.
            Assert.Equal(2, DeviceAndHandle.TryGetGoodHandleForDevice(devices, "127.0.0.5", out var found));
            Assert.Same(devices[1], found);
            // An unknown IP gives 0 and still hands back a non-null entry.
            Assert.Equal(0, DeviceAndHandle.TryGetGoodHandleForDevice(devices, "127.0.0.6", out var none));
            Assert.NotNull(none);
        }
    }
}
