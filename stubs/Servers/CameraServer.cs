// Stand-in for the outdoor IP camera's CGI pages (GET /cgi-bin/<page>?user=..&pwd=..): systeminfo_cgi
// (its key=value lines), network_cgi action=get/set (the network settings, "OK" or "Param not
// change") and pwdgrp_cgi action=update (new user name and password). Wrong credentials give "User
// or Password error". The state starts from data/camera.json and is kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace BraraNo.Servers
{
    public sealed class CameraServer : IDisposable
    {
        private readonly Listener _listener;
        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _systemInfo;
        private readonly Dictionary<string, string> _network;
        private string _user;
        private string _password;

        public CameraServer(int port, string dataDir)
        {
            var root = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "camera.json"))).RootElement;
            _user = root.GetProperty("user").GetString();
            _password = root.GetProperty("password").GetString();
            _systemInfo = root.GetProperty("systeminfo").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString());
            _network = root.GetProperty("network").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString());
            _listener = new Listener("Kamera", Handle, "127.0.0.1", port);
        }

        public void Dispose() => _listener.Dispose();

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string answer;
            lock (_lock)
            {
                answer = Answer(request.Url.AbsolutePath, request.QueryString);
            }
            if (answer == null)
            {
                response.StatusCode = 404;
            }
            else
            {
                Listener.Reply(response, "text/plain; charset=utf-8", answer);
            }
        }

        private string Answer(string path, NameValueCollection query)
        {
            var page = path.StartsWith("/cgi-bin/") ? path.Substring(9) : "";
            if (page != "systeminfo_cgi" && page != "network_cgi" && page != "pwdgrp_cgi")
            {
                return null;
            }
            if (query["user"] != _user || query["pwd"] != _password)
            {
                return "User or Password error\n";
            }
            var action = query["action"];
            if (page == "systeminfo_cgi")
            {
                return Lines(_systemInfo);
            }
            if (page == "network_cgi" && action == "get")
            {
                return Lines(_network);
            }
            if (page == "network_cgi" && action == "set")
            {
                var changed = false;
                foreach (var key in query.AllKeys.Where(k => k != null && _network.ContainsKey(k)))
                {
                    changed |= _network[key] != query[key];
                    _network[key] = query[key];
                }
                return changed ? "OK\n" : "Param not change\n";
            }
            if (page == "pwdgrp_cgi" && action == "update" && !string.IsNullOrEmpty(query["username"]) && !string.IsNullOrEmpty(query["password"]))
            {
                _user = query["username"];
                _password = query["password"];
                return "OK\n";
            }
            return "Param error\n";
        }

        private static string Lines(Dictionary<string, string> values) =>
            string.Concat(values.Select(v => $"{v.Key}={v.Value}\n"));
    }
}
