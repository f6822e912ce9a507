// Stand-in for the start-package server: POST /PackagesAPI.php with the form body
// "startcode=<code>" answers the package JSON of data/packages/<code>.json, an unknown code
// {"Status":"NOT FOUND"}. GET /images/<file> serves the dialog images from data/packages/images;
// "{server}" in a package stands for this server's own address (http://127.0.0.1:<port>).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace BraraNo.Servers
{
    public sealed class PackageServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private readonly string _address;

        public PackageServer(int port, string dataDir)
        {
            _folder = Path.Combine(dataDir, "packages");
            _address = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(_address + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose() => _listener.Close();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Startpakete: " + ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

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
                Write(response, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));
            }
            else if (request.HttpMethod == "GET" && path.StartsWith("/images/") && File.Exists(Path.Combine(_folder, "images", Path.GetFileName(path))))
            {
                Write(response, "image/png", File.ReadAllBytes(Path.Combine(_folder, "images", Path.GetFileName(path))));
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private static void Write(HttpListenerResponse response, string contentType, byte[] bytes)
        {
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
