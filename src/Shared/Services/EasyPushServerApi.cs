/*
 * Each public call builds a JSON request, usually starting from the account fields made by
 * Account, and sends it through PostAsync. PostAsync turns any status other than 0 into a
 * GeneralErrorException, so callers only ever see a success answer. Every call shares one
 * HttpClient whose handler uses the pinned-key certificate check, so a server certificate the
 * system does not trust is still accepted if its key hash is among those last loaded. That
 * includes the call that fetches the hashes itself.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BraraNo.Shared.Services
{
    /// <summary>
    /// Client of the cloud/push server at EssentialSettings.EasyServerUrl. Every call is a POST of a
    /// JSON object; the answer is a JSON object whose "status" is 0 on success, -1 for an unknown
    /// CloudMatic ID or user name, -2 for a wrong password, other negative values for other errors
    /// (with a "message").
    /// </summary>
    public static class EasyPushServerApi
    {
        /// <summary>
        /// Carries the server's "status" so callers can tell refused logins (-1, -2) from other
        /// errors.
        /// </summary>
        public class GeneralErrorException : Exception
        {
            public GeneralErrorException(int statusCode, string message) : base(message)
            {
                StatusCode = statusCode;
            }

            public int StatusCode { get; }
        }

        public class LoginFailedException : Exception
        {
            public LoginFailedException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// One shared client for all calls rather than one per request; its 15-second timeout
        /// covers each whole call.
        /// </summary>
        static readonly HttpClient Client = new HttpClient(ServicePointConfiguration.CreateHandler()) { Timeout = TimeSpan.FromSeconds(15) };

        static string GetUrl(string path)
        {
            // Trailing slashes of the setting are trimmed so exactly one slash joins the parts:
            // "base/" and "push/login" give "base/push/login".
            return EasyConvert.ToString(EssentialSettings.EasyServerUrl).TrimEnd('/') + "/" + path;
        }

        /// <summary>
        /// Throws GeneralErrorException for every status other than 0.
        /// </summary>
        static async Task<JObject> PostAsync(string path, JObject request)
        {
            var content = new StringContent(request.ToString(), Encoding.UTF8, "application/json");
            var response = await Client.PostAsync(GetUrl(path), content);
            // A non-2xx HTTP status throws an HttpRequestException here, before any JSON is read,
            // so it never becomes a GeneralErrorException.
            response.EnsureSuccessStatusCode();
            // Dates stay text, so their offset is read below and not lost.
            var answer = JsonConvert.DeserializeObject<JObject>(await response.Content.ReadAsStringAsync(),
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

            // An answer without a "status" counts as -3 and so as an error, never as success.
            var status = (int?)answer["status"] ?? -3;
            if (status != 0)
            {
                // For -1 and -2 the server's message is replaced by a fixed login-failed text; a
                // missing or blank message otherwise falls back to "Fehler".
                var message = status == -1 || status == -2 ? "Der Login ist fehlgeschlagen" : EasyConvert.ToString((string)answer["message"]);
                throw new GeneralErrorException(status, string.IsNullOrWhiteSpace(message) ? "Fehler" : message);
            }
            return answer;
        }

        static JObject Account(int cloudMaticId, string username, string password)
        {
            // Null user name or password is sent as "" so the keys are always present.
            return new JObject
            {
                ["cloudMaticId"] = cloudMaticId,
                ["username"] = username ?? "",
                ["password"] = password ?? ""
            };
        }

        public static async Task CheckSmartHomeLoginDataAsync(int cloudMaticId, string username, string password)
        {
            // Unlike CheckLoginDataAsync, a refused login here stays a GeneralErrorException,
            // carrying status -1 or -2 and the login-failed text.
            await PostAsync("smarthome/login", Account(cloudMaticId, username, password));
        }

        /// <summary>
        /// A refused login (-1, -2) becomes a LoginFailedException; other errors stay as they are.
        /// </summary>
        public static async Task CheckLoginDataAsync(int cloudMaticId, string username, string password)
        {
            try
            {
                await PostAsync("push/login", Account(cloudMaticId, username, password));
            }
            catch (GeneralErrorException ex) when (ex.StatusCode == -1 || ex.StatusCode == -2)
            {
                throw new LoginFailedException(ex.Message);
            }
        }

        public static async Task<List<string>> GetKeyPinningHashesAsync()
        {
            var answer = await PostAsync("keypinning/hashes", new JObject());
            // A missing "hashes" array gives an empty list, which
            // GetValidHashesFromKeyPinningServer then stores, replacing every known hash.
            return (answer["hashes"] as JArray ?? new JArray()).Select(x => EasyConvert.ToString((string)x)).ToList();
        }

        public static async Task RegisterDeviceAsync(string tag, string token, bool groupPushMessages, int cloudMaticId, string username, string password)
        {
            var request = Account(cloudMaticId, username, password);
            request["tag"] = tag;
            request["token"] = token;
            request["groupPushMessages"] = groupPushMessages;
            await PostAsync("push/register", request);
        }

        public static async Task UnregisterDeviceAsync(string tag, int cloudMaticId, string username, string password)
        {
            var request = Account(cloudMaticId, username, password);
            request["tag"] = tag;
            await PostAsync("push/unregister", request);
        }

        /// <summary>
        /// The messages the server kept for this tag since they were last fetched, oldest first.
        /// </summary>
        public static async Task<List<PushMessage>> GetMissedPushMessagesAsync(string tag, int cloudMaticId, string username, string password)
        {
            var request = Account(cloudMaticId, username, password);
            request["tag"] = tag;
            var answer = await PostAsync("push/missed", request);

            var messages = new List<PushMessage>();
            foreach (var item in answer["messages"] as JArray ?? new JArray())
            {
                // An id that is not a Guid or a date that does not parse throws, which fails the
                // whole fetch and not just that message.
                messages.Add(new PushMessage
                {
                    ID = Guid.Parse((string)item["id"]),
                    EventTitle = (string)item["title"],
                    Message = (string)item["message"],
                    ServerDateReceived = DateTimeOffset.Parse((string)item["date"], System.Globalization.CultureInfo.InvariantCulture).LocalDateTime
                });
            }
            // OrderBy is stable, so messages with equal times keep the server's order.
            return messages.OrderBy(x => x.ServerDateReceived).ToList();
        }
    }
}
