// Stand-in for the start-package server: POST /PackagesAPI.php with the form body
// "startcode=<code>" answers the package JSON of data/packages/<code>.json, an unknown code
// {"Status":"NOT FOUND"}. GET /images/<file> serves the dialog images from data/packages/images;
// "{server}" in a package stands for this server's own address (http://127.0.0.1:<port>).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace BraraNo.Servers
{
    public sealed class PackageServer : IDisposable
    {
        private readonly Listener _listener;
        private readonly string _folder;
        private readonly string _address;

        public PackageServer(int port, string dataDir)
        {
            _folder = Path.Combine(dataDir, "packages");
            _address = $"http://127.0.0.1:{port}";
            _listener = new Listener("Startpakete", Answer, "127.0.0.1", port);
        }

        public void Dispose() => _listener.Dispose();

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            if (request.HttpMethod == "POST" && path == "/PackagesAPI.php")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.ASCII))
                {
                    body = reader.ReadToEnd();
                }
                var code = body.Split('&').Where(p => p.StartsWith("startcode=")).Select(p => WebUtility.UrlDecode(p.Substring(10)).Trim()).FirstOrDefault() ?? "";
                var file = Path.Combine(_folder, code + ".json");
                var json = code.Length > 0 && code.All(char.IsLetterOrDigit) && File.Exists(file) ? File.ReadAllText(file).Replace("{server}", _address) : "{\"Status\":\"NOT FOUND\"}";
                Listener.Reply(response, "application/json; charset=utf-8", json);
            }
            else if (request.HttpMethod == "GET" && path.StartsWith("/images/") && File.Exists(Path.Combine(_folder, "images", Path.GetFileName(path))))
            {
                Listener.Reply(response, "image/png", File.ReadAllBytes(Path.Combine(_folder, "images", Path.GetFileName(path))));
            }
            else
            {
                response.StatusCode = 404;
            }
        }
    }
}
