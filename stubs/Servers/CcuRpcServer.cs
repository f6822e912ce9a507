// Stand-in for the XML-RPC interfaces of the home's central unit (CCU): BidCos-Wired 2000,
// BidCos-RF 2001, internal devices 2002, Homegear 2003, HmIP-RF 2010, CUxD 8701 and virtual
// devices 9292 (path /groups), all on 127.0.0.1 (or another loopback address given).
// Devices and values come from data/ccu-devices.json. Calls answered: init (registers or, without interface id,
// de-registers a callback; on registering it calls the callback's listDevices and then
// newDevices with the devices the callback does not know yet), getValue, setValue,
// system.listMethods. An event goes to the callbacks registered on a port with
// GET http://127.0.0.1:<port>/event?address=<channel>&key=<value key>&value=<value>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace BraraNo.Servers
{
    public sealed class CcuRpcServer : IDisposable
    {
        public static readonly int[] Ports = { 2000, 2001, 2002, 2003, 2010, 8701, 9292 };

        private sealed class Interface
        {
            public List<object> Devices = new List<object>();
            public Dictionary<string, Dictionary<string, object>> Values = new Dictionary<string, Dictionary<string, object>>();
            public Dictionary<string, string> Callbacks = new Dictionary<string, string>(); // interface id -> url
        }

        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Dictionary<int, Interface> interfaces = Ports.ToDictionary(p => p, p => new Interface());
        private readonly Listener listener;

        /// <param name="host">loopback address to listen on; tests use another one than a running
        /// stand-in program.</param>
        public CcuRpcServer(string dataDir, string host = "127.0.0.1")
        {
            var file = Path.Combine(dataDir, "ccu-devices.json");
            if (File.Exists(file))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                foreach (var item in doc.RootElement.GetProperty("interfaces").EnumerateArray())
                {
                    var iface = interfaces[item.GetProperty("port").GetInt32()];
                    iface.Devices = ((object[])FromJson(item.GetProperty("devices"))).ToList();
                    foreach (var channel in item.GetProperty("values").EnumerateObject())
                        iface.Values[channel.Name] = channel.Value.EnumerateObject().ToDictionary(v => v.Name, v => FromJson(v.Value));
                }
            }
            listener = new Listener("CCU XML-RPC", Handle, host, Ports);
        }

        /// <summary>The interface ids registered on all ports.</summary>
        public string[] CallbackIds()
        {
            lock (interfaces)
                return interfaces.Values.SelectMany(i => i.Callbacks.Keys).ToArray();
        }

        public void Dispose() => listener.Dispose();

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var port = request.Url.Port;
            var iface = interfaces[port];
            string answer;
            try
            {
                if (port == 9292 && !request.Url.AbsolutePath.StartsWith("/groups"))
                {
                    response.StatusCode = 404;
                    answer = "";
                }
                else if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/event")
                {
                    var q = request.QueryString;
                    answer = "OK " + SendEvent(iface, q["address"], q["key"], Parse(q["value"])) + "\n";
                }
                else
                {
                    var root = XDocument.Load(request.InputStream).Root;
                    var args = root.Element("params")?.Elements("param").Select(p => Read(p.Element("value"))).ToArray() ?? new object[0];
                    answer = Response(Call(iface, (string)root.Element("methodName"), args));
                }
            }
            catch (Exception ex)
            {
                answer = Fault(-1, ex.Message);
            }
            Listener.Reply(response, "text/xml", answer);
        }

        private object Call(Interface iface, string method, object[] args)
        {
            switch (method)
            {
                case "init":
                    var url = (string)args[0];
                    var id = args.Length > 1 ? (string)args[1] : "";
                    if (string.IsNullOrEmpty(id))
                    {
                        lock (interfaces)
                            foreach (var key in iface.Callbacks.Where(c => c.Value == url).Select(c => c.Key).ToList())
                                iface.Callbacks.Remove(key);
                        return "";
                    }
                    lock (interfaces)
                        iface.Callbacks[id] = url;
                    // As the unit does: ask what the client knows, then send the rest.
                    var known = ((IEnumerable)Invoke(url, "listDevices", id)).Cast<Hashtable>()
                        .Select(d => d["ADDRESS"] + "/" + d["VERSION"]).ToHashSet();
                    var news = iface.Devices.Cast<Hashtable>().Where(d => !known.Contains(d["ADDRESS"] + "/" + d["VERSION"])).ToArray();
                    if (news.Length > 0)
                        Invoke(url, "newDevices", id, news);
                    return "";
                case "getValue":
                    lock (interfaces)
                        if (iface.Values.TryGetValue((string)args[0], out var channel) && channel.TryGetValue((string)args[1], out var value))
                            return value;
                    throw new InvalidOperationException("Unknown Parameter value");
                case "setValue":
                    lock (interfaces)
                    {
                        // The real unit answers an address it has no device for with a fault, but
                        // setValue here creates the channel.
                        if (!iface.Values.ContainsKey((string)args[0]))
                            iface.Values[(string)args[0]] = new Dictionary<string, object>();
                        iface.Values[(string)args[0]][(string)args[1]] = args[2];
                    }
                    return "";
                case "system.listMethods":
                    // The real interfaces answer many more methods, among them listDevices,
                    // getParamset, putParamset, getDeviceDescription and ping. Here any other name
                    // ends in the fault below, and this list names only the four that are handled.
                    return new object[] { "init", "getValue", "setValue", "system.listMethods" };
                default:
                    throw new InvalidOperationException("Unknown method " + method);
            }
        }

        /// <summary>Stores the value and sends it as an event (in a system.multicall, as the unit
        /// does) to every callback registered on the port. Returns the number reached.</summary>
        private int SendEvent(Interface iface, string address, string key, object value)
        {
            KeyValuePair<string, string>[] callbacks;
            lock (interfaces)
            {
                if (!iface.Values.ContainsKey(address))
                    iface.Values[address] = new Dictionary<string, object>();
                iface.Values[address][key] = value;
                callbacks = iface.Callbacks.ToArray();
            }
            int reached = 0;
            foreach (var cb in callbacks)
            {
                try
                {
                    var call = new Hashtable { { "methodName", "event" }, { "params", new object[] { cb.Key, address, key, value } } };
                    Invoke(cb.Value, "system.multicall", (object)new object[] { call });
                    reached++;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"CCU XML-RPC: event to {cb.Value} failed: {ex.Message}");
                }
            }
            return reached;
        }

        private static object Invoke(string url, string method, params object[] args)
        {
            var xml = new XElement("methodCall", new XElement("methodName", method),
                new XElement("params", args.Select(a => new XElement("param", Write(a)))));
            var response = client.PostAsync(url, new StringContent(xml.ToString(), Encoding.UTF8, "text/xml")).Result;
            var root = XDocument.Parse(response.Content.ReadAsStringAsync().Result).Root;
            if (root.Element("fault") != null)
                throw new InvalidOperationException("fault from " + url);
            return Read(root.Element("params")?.Element("param")?.Element("value"));
        }

        private static object Parse(string text)
        {
            if (text == "true" || text == "false") return text == "true";
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) return i;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            return text ?? "";
        }

        private static object FromJson(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Object => new Hashtable(e.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value))),
            JsonValueKind.Array => e.EnumerateArray().Select(FromJson).ToArray(),
            JsonValueKind.Number => e.TryGetInt32(out var i) ? i : e.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => e.GetString() ?? ""
        };

        private static XElement Write(object v) => new XElement("value", v switch
        {
            bool b => new XElement("boolean", b ? 1 : 0),
            int i => new XElement("i4", i),
            double d => new XElement("double", d.ToString("R", CultureInfo.InvariantCulture)),
            IDictionary h => new XElement("struct", h.Keys.Cast<object>().Select(k => new XElement("member", new XElement("name", k), Write(h[k])))),
            IEnumerable a when v is not string => new XElement("array", new XElement("data", a.Cast<object>().Select(Write))),
            _ => new XElement("string", Convert.ToString(v, CultureInfo.InvariantCulture))
        });

        private static object Read(XElement value)
        {
            var t = value?.Elements().FirstOrDefault();
            if (t == null) return value?.Value;
            switch (t.Name.LocalName)
            {
                case "i4": case "int": return int.Parse(t.Value, CultureInfo.InvariantCulture);
                case "double": return double.Parse(t.Value, CultureInfo.InvariantCulture);
                case "boolean": return t.Value.Trim() == "1";
                case "array": return t.Element("data").Elements("value").Select(Read).ToArray();
                case "struct": return new Hashtable(t.Elements("member").ToDictionary(m => (string)m.Element("name"), m => Read(m.Element("value"))));
                default: return t.Value;
            }
        }

        private static string Response(object v) => new XElement("methodResponse", new XElement("params", new XElement("param", Write(v)))).ToString();

        /// <summary>
        /// Every fault here carries code -1 from the catch in Handle, while the real interfaces
        /// give different negative codes depending on the cause.
        /// </summary>
        private static string Fault(int code, string text) => new XElement("methodResponse", new XElement("fault",
            Write(new Hashtable { { "faultCode", code }, { "faultString", text } }))).ToString();
    }
}
