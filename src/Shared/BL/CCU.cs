/*
 * Models a home-automation central unit with its connection, account and device details, and
 * derives from them whether the unit is usable: account assignment, certificate expiry, firmware
 * minimum, and which URL reaches it. CcuUrl chooses between the local IP and a remote host built
 * from CloudMaticId by comparing the current Wi-Fi with HomeWifiName, and InternalConnection reads
 * that choice back. The reachability and readiness checks hand the unit itself to a ScriptProxy.
 * CheckIfCcuReady stores its answer in IsCcuReady, so later reads see the last result.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DL.SQLite;
using BraraNo.Shared.Helpers;
using BraraNo.Shared.Model;
using HomeMatic.Remoting;

namespace BraraNo.Shared.BL
{
    public class CCU : EasyBaseClass, IMarcelloDbEntity
    {
        public const string Limiter = "EASY==CCU==EASY";

        public Guid ID { get; set; }

        public int CloudMaticId { get; set; }

        public string CloudMaticUsername { get; set; }

        public string CloudMaticPassword { get; set; }

        public string GeneratedKey { get; set; }

        public string IP { get; set; }

        public string FriendylName { get; set; }

        public string ModelDescription { get; set; }

        public string UPC { get; set; }

        public string UDN { get; set; }

        public string Manufacturer { get; set; }

        public string FirmwareVersion { get; set; }

        public DateTime? CertificateValidDateTime { get; set; }

        /// <summary>
        ///     User assignment
        /// </summary>
        public int UserId { get; set; }

        public int UserHasAccount { get; set; }

        public string Username { get; set; }

        public bool IsCcuReady { get; set; }

        public bool IsHomegearInstalled { get; set; }

        public bool IsEasyCamModuleInstalled { get; set; }

        public bool IsScriptApiEnabled { get; set; }

        public string HomeWifiName { get; set; }

        [Ignore]
        public bool IsCmAccInstalled()
        {
            // Both values must be positive; a user id without an account flag, or an account flag
            // without a user id, counts as not installed.
            return UserId > 0 && UserHasAccount > 0;
        }

        [Ignore]
        public bool IsCertificateValid()
        {
            // Compared against local time, so a certificate still counts as valid at the exact
            // instant it expires; a null date counts as invalid.
            if (CertificateValidDateTime != null)
            {
                if (CertificateValidDateTime.Value >= DateTime.Now)
                    return true;
                else
                    return false;
            }
            return false;
        }

        [Ignore]
        public bool IsUpdatePossible()
        {
            // A null or empty name yields false without calling Contains; the match is
            // case-sensitive, so a name containing only "ccu2" does not qualify.
            return !string.IsNullOrEmpty(FriendylName) && FriendylName.Contains("CCU2");
        }

        [Ignore]
        public string Serialnumber
        {
            get
            {
                try
                {
                    // Removes both words from the model description and trims the rest, e.g.
                    // "Central XYZ1" becomes "XYZ1"; a null description throws inside the try and
                    // yields an empty string.
                    return ModelDescription.Replace("HomeMatic", "").Replace("Central", "").Trim();
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        [Ignore]
        public bool IsFirmwareValid()
        {
            try
            {

                /// overwrite 
                var overwriteMinimumVersionRequired = "";
                ///only check version for actual version 
                var fwVersion = FirmwareVersion.Split('.');

                var isFirmwareValid = false;
                var majorVersion = 0;
                var minorVersion = 0;
                var patchLevel = 0;
                if (fwVersion.Length > 0)
                {
                    majorVersion = EasyConvert.ToInt32(fwVersion[0]);
                }
                if (fwVersion.Length > 1)
                {
                    minorVersion = EasyConvert.ToInt32(fwVersion[1]);
                }
                if (fwVersion.Length > 2)
                {
                    patchLevel = EasyConvert.ToInt32(fwVersion[2]);
                }

                /// set as default 
                var minFwVersionSupported = "2.9.0";
                
                // A non-empty minimum from the customer package replaces the 2.9.0 default.
                if (CustomClass.GetInstance().CustomersPackage != null &&
                    CustomClass.GetInstance().CustomersPackage.CCU != null)
                {
                    var cusPkgMinFwVersion = CustomClass.GetInstance().CustomersPackage.CCU.MinFirmwareVersionRequired;
                    if (!string.IsNullOrEmpty(cusPkgMinFwVersion))
                    {
                        minFwVersionSupported = cusPkgMinFwVersion;
                    }
                }
                
                if (!string.IsNullOrEmpty(overwriteMinimumVersionRequired))
                {
                    minFwVersionSupported = overwriteMinimumVersionRequired;
                }

                var minFwVer = minFwVersionSupported.Split('.');
                var minMajorVersion = 0;
                var minMinorVersion = 0;
                var minPatchLevel = 0;
                if (minFwVer.Length > 0)
                {
                    minMajorVersion = EasyConvert.ToInt32(minFwVer[0]);
                }
                if (minFwVer.Length > 1)
                {
                    minMinorVersion = EasyConvert.ToInt32(minFwVer[1]);
                }
                if (minFwVer.Length > 2)
                {
                    minPatchLevel = EasyConvert.ToInt32(minFwVer[2]);
                }

                if (majorVersion >= minMajorVersion)
                {
                    isFirmwareValid = true;
                }
                else
                {
                    isFirmwareValid = false;
                }

                // Decides on major and minor: against 2.9.0, "2.29.22" passes because 29 >= 9,
                // "3.0" passes on the higher major, and "2.8.5" fails.
                if (majorVersion > minMajorVersion || (majorVersion == minMajorVersion && minorVersion >= minMinorVersion))
                {
                    isFirmwareValid = true;
                }
                else
                {
                    isFirmwareValid = false;
                }

                return isFirmwareValid;

            }
            catch (Exception ex)
            {
                // Any parse or lookup failure is logged and treated as unsupported firmware.
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads CcuUrl, so each access repeats the Wi-Fi lookup and the console message; true when
        /// the local URL was chosen.
        /// </summary>
        public bool InternalConnection => !CcuUrl.Contains("meine-homematic.de");

        public string CcuUrl
        {

            get
            {
                var wfInfo = WifiHelper.GetCurrentWifi();
                // && binds tighter than ||, so a CloudMaticId of 0 selects the local URL on its
                // own, whatever the Wi-Fi or IP; otherwise IP must be set and the current Wi-Fi
                // UUID must equal HomeWifiName, ignoring case.
                if (wfInfo != null 
                    && !string.IsNullOrEmpty(wfInfo.UUID)
                    && !string.IsNullOrEmpty(IP)
                    && EasyConvert.ToString(wfInfo.UUID).ToUpper() == EasyConvert.ToString(HomeWifiName).ToUpper()
                    || CloudMaticId == 0)
                {
                    Console.WriteLine("!!! using local connection !!!");
                    return $"http://{IP}/";
                }
                Console.WriteLine("!!! using external connection !!!");
                // Off the home network with a nonzero CloudMatic id, the unit is addressed over
                // HTTPS through a host name built from that id.
                return $"https://{CloudMaticId}.meine-homematic.de/";
            }

        }

        public async Task<bool> CheckIfCcuReadyAsync()
        {
            // Runs the blocking readiness check on a thread-pool task; any failure becomes false,
            // and IsCcuReady is written from that task.
            return await Task.Factory.StartNew(() =>
            {
                try
                {
                    if (CheckIfCcuReady())
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception )
                {
                    return false;
                }
            });
        }

        public bool CheckIfReachable()
        {
            try
            {
                // Any exception from building or calling the proxy is reported as unreachable
                // rather than thrown.
                var script = new ScriptProxy(this);
                return script.IsReachableN();
            }
            catch
            {
                return false;
            }
        }

        public bool CheckIfCcuReady()
        {
            try
            {
                var script = new ScriptProxy(this);
                var isReady = script.IsCcuReady();
                // Caches the answer so IsCcuReady reflects the latest check; the catch resets it
                // to false on failure.
                IsCcuReady = isReady;
                return isReady;
            }
            catch
            {
                IsCcuReady = false;
                return false;
            }
        }
    }
}
