using System;
using System.Threading.Tasks;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DAL;
using BraraNo.Shared.Model;
using Newtonsoft.Json;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// One smart-home installation the user keeps: a cloud connection (CloudMatic) and/or a local
    /// installation reached by host name.
    /// </summary>
    public class SmartHomeConfiguration : IMarcelloDbEntity
    {
        /// <summary>
        /// Host of the cloud; each installation is reached below its CloudMatic id.
        /// </summary>
        public const string CloudHost = "cloud-service.example";

        public Guid ID { get; set; }

        public string Name { get; set; }

        public bool IsLocalConnectionActive { get; set; }

        public LocalConnection Local { get; set; } = new LocalConnection();

        public CloudMaticConnection CloudMatic { get; set; } = new CloudMaticConnection();

        [JsonIgnore]
        public bool IsDefined => Local.IsDefined || CloudMatic.IsDefined;

        /// <summary>
        /// The address of the web interface: the local host when one is set and, with
        /// checkLocalReachability, answers as a CloudMatic SmartHome installation. Otherwise the
        /// cloud: for an unreachable host the local installation's CloudMatic (if set) when it may
        /// stand in; without a local host the configuration's own CloudMatic first. A local host
        /// that does not answer and may not be replaced stays the address. The page is v3 when the
        /// user chose it, else v2.
        /// </summary>
        public async Task<string> DetermineUrlAsync(bool checkLocalReachability)
        {
            var page = EssentialSettings.UserChosenV3 || SettingsRepository.Get(false).UserChosenV3 ? "v3" : "v2";
            var cloudMaticId = CloudMatic.IsDefined ? CloudMatic.Id : Local.CloudMatic.Id;

            if (Local.IsHostDefinied)
            {
                var localUrl = new UriBuilder("http", Local.Host, 80, $"/cmsh/{page}/index.html").Uri.AbsoluteUri;
                if (!checkLocalReachability)
                {
                    return localUrl;
                }

                try
                {
                    await Local.IsCloudMaticSmartHomeReachableViaHost();
                    return localUrl;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    if (!Local.UseCloudMaticWhenLocalNotReachable || (!Local.IsCloudMaticDefined && !CloudMatic.IsDefined))
                    {
                        return localUrl;
                    }

                    cloudMaticId = Local.IsCloudMaticDefined ? Local.CloudMatic.Id : CloudMatic.Id;
                }
            }

            if (cloudMaticId <= 0)
            {
                throw new InvalidOperationException("Für diese SmartHome Konfiguration ist keine Verbindung angegeben");
            }

            return $"https://{cloudMaticId}.{CloudHost}/cmsh/{page}/index.html";
        }
    }
}
