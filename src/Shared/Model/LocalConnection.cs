/*
 * Stores how to reach a smart-home installation: a local host with credentials, a nested
 * CloudMatic account and a fallback flag. The JsonIgnore properties are derived from stored values
 * and kept out of JSON. Only Host, Username, Password, CloudMatic and the fallback flag are
 * serialized.
 */
using Newtonsoft.Json;
using System;
using ModernHttpClient;
using System.Threading.Tasks;

namespace BraraNo.Shared.Model
{
    public class LocalConnection
    {
        public string Host { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        [JsonIgnore]
        public bool IsDefined => IsCloudMaticDefined || IsHostDefinied;

        /// <summary>
        /// Reads CloudMatic.Id directly, so it relies on CloudMatic being non-null, which its
        /// initializer provides.
        /// </summary>
        [JsonIgnore]
        public bool IsCloudMaticDefined => this.CloudMatic.Id > 0;

        [JsonIgnore]
        public bool IsHostDefinied => !string.IsNullOrEmpty(this.Host);
        /// <summary>
        /// Only ever returns true or throws. It requests /cmsh/index.html on Host over plain HTTP
        /// port 80 with a two-second timeout. It needs a success status and a body that contains
        /// CloudMatic in any casing. Every failure, including its own checks and timeouts, is
        /// rethrown as one Exception whose German message is prefixed to the inner message.
        /// </summary>
        public async Task<bool> IsCloudMaticSmartHomeReachableViaHost()
        {
            try
            {
                if (!this.IsHostDefinied)
                {
                    throw new Exception("Die lokalen Daten wurden nicht angegeben");
                }

                var url = new UriBuilder("http", this.Host, 80, "/cmsh/index.html").Uri.AbsoluteUri;
                using var httpClient = new System.Net.Http.HttpClient(new ModernHttpClient.NativeMessageHandler())
                {
                    Timeout = TimeSpan.FromSeconds(2)
                };

                using var response = await httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Fehler mit dem folgenden Status Code: {response.StatusCode}");
                }

                var responseString = await response.Content.ReadAsStringAsync();
                var checkString = EasyConvert.ToString(responseString);
                if (!checkString.Contains("CloudMatic", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Die lokale Installation zeigt auf keine gültige CloudMatic SmartHome Installation");
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim prüfen der lokalen SmartHome Installation: " + ex.Message);
            }
        }

        public CloudMaticConnection CloudMatic { get; set; } = new CloudMaticConnection();

        public bool UseCloudMaticWhenLocalNotReachable { get; set; } = true;

    }

    public class CloudMaticConnection
    {
        public int Id { get; set; }
        public string Username { get; set; }

        public string Password { get; set; }

        public bool IsAutoLoginActivated { get; set; }

        [JsonIgnore]
        public bool IsDefined => this.Id > 0;
    }
}
