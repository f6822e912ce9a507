// Stand-in for the vendor's cloud/push server: login checks of CloudMatic accounts (smart-home and
// push), key-pinning hashes, push registrations of device tags, and push messages kept for the
// registered devices until they fetch them. Accounts come from data/accounts.json, hashes from
// data/keypinning.json; registrations and messages live in memory.
// Every request is a POST of a JSON object to http://127.0.0.1:PORT/<path>; every answer is a JSON
// object with "status": 0 ok, -1 unknown CloudMatic ID or user name, -2 wrong password,
// -3 bad request.
//   smarthome/login, push/login   {cloudMaticId, username, password}
//   keypinning/hashes             {}                              -> {status, hashes:[...]}
//   push/register                 {account..., tag, token, groupPushMessages}
//   push/unregister               {account..., tag}
//   push/missed                   {account..., tag}               -> {status, messages:[{id, title, message, date}]}
//   push/send                     {apiKey, title, message} or {account..., title, message}
// The web interface's inventory download is a GET of any path with ?call=getinventory: a CSV list
// (semicolons) of the devices in data/ccu-devices.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BraraNo.Servers
{
    public sealed class CloudServer : IDisposable
    {
        sealed class Account
        {
            public int CloudMaticId;
            public string Username;
            public string Password;
        }

        sealed class Message
        {
            public Guid Id;
            public string Title;
            public string Text;
            public DateTimeOffset Date;
        }

        sealed class Registration
        {
            public int CloudMaticId;
            public string Tag;
            public string Token;
            public bool GroupPushMessages;
            public List<Message> Waiting = new List<Message>();
        }

        readonly Listener _listener;
        readonly List<Account> _accounts = new List<Account>();
        readonly List<string> _hashes = new List<string>();
        readonly Dictionary<string, Registration> _registrations = new Dictionary<string, Registration>();
        readonly object _lock = new object();
        readonly string _dataDir;

        public CloudServer(int port, string dataDir)
        {
            _dataDir = dataDir;
            foreach (var node in JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "accounts.json"))).AsArray())
            {
                _accounts.Add(new Account
                {
                    CloudMaticId = (int)node["cloudMaticId"],
                    Username = (string)node["username"],
                    Password = (string)node["password"]
                });
            }
            var hashFile = Path.Combine(dataDir, "keypinning.json");
            if (File.Exists(hashFile))
                _hashes.AddRange(JsonNode.Parse(File.ReadAllText(hashFile)).AsArray().Select(x => (string)x));

            _listener = new Listener("Cloud", Handle, "127.0.0.1", port);
        }

        void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.HttpMethod == "GET" && request.QueryString["call"] == "getinventory")
            {
                Listener.Reply(response, "text/csv; charset=utf-8", Inventory());
                return;
            }
            JsonObject answer;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var json = string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body).AsObject();
                lock (_lock)
                {
                    answer = Answer(request.Url.AbsolutePath.Trim('/'), json);
                }
            }
            catch (Exception ex)
            {
                answer = Error(-3, "Ungültige Anfrage: " + ex.Message);
            }
            if (answer == null)
            {
                response.StatusCode = 404;
                answer = Error(-3, "Unbekannter Pfad");
            }
            Listener.Reply(response, "application/json; charset=utf-8", answer.ToJsonString(JsonOptions));
        }

        /// <summary>One line per device (not per channel): interface;address;type;firmware.</summary>
        string Inventory()
        {
            var csv = new StringBuilder("Schnittstelle;Adresse;Typ;Firmware\n");
            foreach (var iface in JsonNode.Parse(File.ReadAllText(Path.Combine(_dataDir, "ccu-devices.json")))["interfaces"].AsArray())
                foreach (var device in iface["devices"].AsArray().Where(d => (string)d["PARENT"] == ""))
                    csv.Append($"{(string)iface["name"]};{(string)device["ADDRESS"]};{(string)device["TYPE"]};{(string)device["FIRMWARE"]}\n");
            return csv.ToString();
        }

        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static JsonObject Ok() => new JsonObject { ["status"] = 0 };

        static JsonObject Error(int status, string message) => new JsonObject { ["status"] = status, ["message"] = message };

        /// <summary>-1 unknown ID or user name, -2 wrong password, 0 when the account matches.</summary>
        int CheckAccount(JsonObject request)
        {
            var id = (int?)request["cloudMaticId"] ?? 0;
            var username = (string)request["username"] ?? "";
            var account = _accounts.FirstOrDefault(a => a.CloudMaticId == id && string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
            if (account == null)
                return -1;
            return account.Password == ((string)request["password"] ?? "") ? 0 : -2;
        }

        JsonObject Answer(string path, JsonObject request)
        {
            switch (path)
            {
                case "keypinning/hashes":
                    var answer = Ok();
                    answer["hashes"] = new JsonArray(_hashes.Select(h => (JsonNode)h).ToArray());
                    return answer;
                case "push/send":
                    return Send(request);
                case "smarthome/login":
                case "push/login":
                case "push/register":
                case "push/unregister":
                case "push/missed":
                    break;
                default:
                    return null;
            }

            var status = CheckAccount(request);
            if (status != 0)
                return Error(status, "Der Login ist fehlgeschlagen");
            if (path.EndsWith("/login"))
                return Ok();

            var id = (int)request["cloudMaticId"];
            var tag = (string)request["tag"];
            if (string.IsNullOrWhiteSpace(tag))
                return Error(-3, "Kein Tag angegeben");

            _registrations.TryGetValue(tag, out var registration);
            switch (path)
            {
                case "push/register":
                    // A renewal keeps the messages still waiting for the tag.
                    if (registration == null || registration.CloudMaticId != id)
                        registration = _registrations[tag] = new Registration { CloudMaticId = id, Tag = tag };
                    registration.Token = (string)request["token"];
                    registration.GroupPushMessages = (bool?)request["groupPushMessages"] ?? false;
                    return Ok();
                case "push/unregister":
                    if (registration != null && registration.CloudMaticId == id)
                        _registrations.Remove(tag);
                    return Ok();
                default: // push/missed: an unregistered tag has nothing waiting
                    var messages = new JsonArray();
                    if (registration != null && registration.CloudMaticId == id)
                    {
                        foreach (var m in registration.Waiting)
                        {
                            messages.Add(new JsonObject
                            {
                                ["id"] = m.Id.ToString(),
                                ["title"] = m.Title,
                                ["message"] = m.Text,
                                ["date"] = m.Date.ToString("o")
                            });
                        }
                        registration.Waiting.Clear();
                    }
                    var missed = Ok();
                    missed["messages"] = messages;
                    return missed;
            }
        }

        /// <summary>
        /// With an apiKey the message goes to that device and to the account's devices that group
        /// push messages; with the account data it goes to all of the account's devices.
        /// </summary>
        JsonObject Send(JsonObject request)
        {
            var message = new Message
            {
                Id = Guid.NewGuid(),
                Title = (string)request["title"] ?? "",
                Text = (string)request["message"] ?? "",
                Date = DateTimeOffset.Now
            };

            IEnumerable<Registration> receivers;
            var apiKey = (string)request["apiKey"];
            if (!string.IsNullOrWhiteSpace(apiKey))
            {
                if (!_registrations.TryGetValue(apiKey, out var target))
                    return Error(-1, "Unbekannter API-KEY");
                receivers = _registrations.Values.Where(r => r == target || (r.CloudMaticId == target.CloudMaticId && r.GroupPushMessages));
            }
            else
            {
                var status = CheckAccount(request);
                if (status != 0)
                    return Error(status, "Der Login ist fehlgeschlagen");
                var id = (int)request["cloudMaticId"];
                receivers = _registrations.Values.Where(r => r.CloudMaticId == id);
            }

            var count = 0;
            foreach (var registration in receivers.ToList())
            {
                registration.Waiting.Add(message);
                count++;
            }
            var answer = Ok();
            answer["id"] = message.Id.ToString();
            answer["devices"] = count;
            return answer;
        }

        public void Dispose() => _listener.Dispose();
    }
}
