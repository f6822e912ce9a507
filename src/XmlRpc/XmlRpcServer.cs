/*
 * Start opens an HttpListener and accepts requests in a loop on a pool thread. Each request is
 * then handled on its own task. A POST body is parsed into a method name and arguments. Invoke
 * finds the handler by the part before the last dot and a public, marked method by name and
 * argument count. It converts each argument to the parameter's type and calls it by reflection.
 * Any failure along that path ends as an XmlRpcFault or exception, which Answer writes back as a
 * fault response instead of a result. Stop closes the listener, which ends the accept loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace BraraNo.XmlRpc
{
    /// <summary>
    /// keyValues is the parsed query of the GET request, rawUrl its path with the query text.
    /// </summary>
    public delegate void XmlRpcGetRequestHandler(NameValueCollection keyValues, string rawUrl);

    /// <summary>
    /// XML-RPC server over HTTP on one address and port. A POST carries a methodCall; the method
    /// "name.method" goes to the handler added under "name", a plain "method" to the handler added
    /// under an empty name, and "system.multicall" runs a list of calls. A plain GET raises
    /// OnGetRequest with its query. Errors go back as fault responses.
    /// </summary>
    public class XmlRpcServer
    {
        /// <summary>
        /// Keyed by the method-name prefix given to Add; adding a prefix again replaces the earlier
        /// handler.
        /// </summary>
        private readonly Dictionary<string, object> handlers = new Dictionary<string, object>();
        private HttpListener listener;

        public event XmlRpcGetRequestHandler OnGetRequest;

        public XmlRpcServer(IPAddress address, int port)
        {
            // IPv6 addresses need square brackets in a URL, otherwise the colons would clash with
            // the port.
            var host = address.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + address + "]" : address.ToString();
            HttpListenerUrl = string.Format("http://{0}:{1}/", host, port);
        }

        public string HttpListenerUrl { get; }

        public bool ServerRunning => listener != null && listener.IsListening;

        public void Add(string path, object handler)
        {
            handlers[path ?? string.Empty] = handler;
        }

        public void Start()
        {
            // The field is set only after Start succeeds, so a failed Start leaves ServerRunning
            // false and Listen is never started.
            var l = new HttpListener();
            l.Prefixes.Add(HttpListenerUrl);
            l.Start();
            listener = l;
            Task.Run(() => Listen(l));
        }

        public void Stop()
        {
            var l = listener;
            // Clearing the field first makes ServerRunning false at once; closing then makes the
            // pending GetContextAsync throw, which ends Listen.
            listener = null;
            l?.Close();
        }

        private async Task Listen(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await l.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                // Not awaited, so a slow handler never holds up accepting the next request.
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string response = "";
                // A GET is answered with an empty body (Content-Length 0) whatever the event
                // handlers do.
                if (context.Request.HttpMethod == "GET")
                {
                    OnGetRequest?.Invoke(context.Request.QueryString, context.Request.RawUrl);
                }
                else
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    response = Answer(body);
                    context.Response.ContentType = "text/xml";
                }
                var bytes = Encoding.UTF8.GetBytes(response);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("XmlRpcServer: " + ex.Message);
                // Writing the answer failed part way, so the connection is dropped instead of
                // sending a partial response.
                try { context.Response.Abort(); } catch (Exception) { }
            }
        }

        private string Answer(string body)
        {
            try
            {
                XmlRpcValues.ReadCall(body, out var methodName, out var args);
                return XmlRpcValues.WriteResponse(Invoke(methodName, args));
            }
            catch (XmlRpcFault fault)
            {
                return XmlRpcValues.WriteFault(fault.FaultCode, fault.FaultMessage);
            }
            catch (Exception ex)
            {
                // Anything that is not already a fault, such as malformed XML, is reported with
                // code -32500 and the exception's message.
                return XmlRpcValues.WriteFault(-32500, ex.Message);
            }
        }

        private object Invoke(string methodName, object[] args)
        {
            if (methodName == "system.multicall")
                return Multicall(args.Length > 0 ? args[0] as IList : null);

            // The last dot splits the name: "a.b.getValue" goes to handler "a.b", method
            // "getValue". Without a dot, dot is -1, so the path is empty and the whole text is the
            // method name.
            var dot = methodName.LastIndexOf('.');
            var path = dot < 0 ? string.Empty : methodName.Substring(0, dot);
            var name = methodName.Substring(dot + 1);
            handlers.TryGetValue(path, out var handler);
            // Only public methods are searched; overloads are told apart only by parameter count,
            // and the first match wins.
            var method = handler?.GetType().GetMethods()
                .FirstOrDefault(m => m.GetCustomAttribute<XmlRpcExposedAttribute>() != null
                    && string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)
                    && m.GetParameters().Length == args.Length);
            if (method == null)
                throw new XmlRpcFault(-32601, "Method not found: " + methodName);

            var parameters = method.GetParameters();
            var values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                values[i] = ConvertTo(args[i], parameters[i].ParameterType);
            try
            {
                // Reflection wraps whatever the method throws in TargetInvocationException;
                // unwrapping lets a handler's own XmlRpcFault keep its code, and turns other
                // exceptions into -32500 faults.
                return method.Invoke(handler, values);
            }
            catch (TargetInvocationException ex)
            {
                if (ex.InnerException is XmlRpcFault fault)
                    throw fault;
                throw new XmlRpcFault(-32500, ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Each call gives a one-element array with its result, or a fault struct.
        /// </summary>
        private ArrayList Multicall(IList calls)
        {
            if (calls == null)
                throw new XmlRpcFault(-32602, "system.multicall expects an array of calls");
            var results = new ArrayList();
            foreach (var call in calls)
            {
                try
                {
                    var c = call as Hashtable ?? throw new XmlRpcFault(-32602, "Call is not a struct");
                    var args = c["params"] as IList;
                    // Per call the result is wrapped in a one-element array; a call without
                    // "params" is made with no arguments.
                    results.Add(new[] { Invoke(Convert.ToString(c["methodName"], CultureInfo.InvariantCulture), args?.Cast<object>().ToArray() ?? new object[0]) });
                }
                catch (XmlRpcFault fault)
                {
                    // A failing call becomes a fault struct in its slot, and the remaining calls
                    // still run.
                    results.Add(new Hashtable { { "faultCode", fault.FaultCode }, { "faultString", fault.FaultMessage } });
                }
            }
            return results;
        }

        private static object ConvertTo(object value, Type type)
        {
            // A missing value becomes the type's default, for example 0 for an int parameter.
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            // Arrays are converted element by element, recursively, so nested arrays work too.
            if (type.IsArray && value is IList list)
            {
                var array = Array.CreateInstance(type.GetElementType(), list.Count);
                for (int i = 0; i < list.Count; i++)
                    array.SetValue(ConvertTo(list[i], type.GetElementType()), i);
                return array;
            }
            try
            {
                // Covers the plain conversions, for example the string "42" to the int 42 in
                // invariant culture.
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // A value that cannot be converted is reported as a parameter fault (-32602)
                // rather than a server error.
                throw new XmlRpcFault(-32602, "Cannot convert " + value.GetType().Name + " to " + type.Name);
            }
        }
    }
}
