// Shared by the stand-in servers (stands in for no product part): listens on http://HOST:PORT/ for
// each port given, hands every request to the server's handler on its own task, closes the answer
// afterwards (500 when the handler throws) and stops on Dispose.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace BraraNo.Servers
{
    internal sealed class Listener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _name;
        private readonly Action<HttpListenerRequest, HttpListenerResponse> _handle;

        public Listener(string name, Action<HttpListenerRequest, HttpListenerResponse> handle, string host, params int[] ports)
        {
            _name = name;
            _handle = handle;
            foreach (var port in ports)
                _listener.Prefixes.Add($"http://{host}:{port}/");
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
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                _handle(context.Request, context.Response);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(_name + ": " + ex.Message);
                try { context.Response.StatusCode = 500; context.Response.Close(); }
                catch (Exception) { context.Response.Abort(); }
            }
        }

        public static void Reply(HttpListenerResponse response, string contentType, string text) =>
            Reply(response, contentType, Encoding.UTF8.GetBytes(text));

        public static void Reply(HttpListenerResponse response, string contentType, byte[] bytes)
        {
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
