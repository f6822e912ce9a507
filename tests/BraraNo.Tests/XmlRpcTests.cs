using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using BraraNo.Servers;
using BraraNo.Shared.BL;
using BraraNo.Shared.CL;
using BraraNo.Shared.DAL;
using BraraNo.Shared.DL;
using BraraNo.XmlRpc;
using HomeMatic.Remoting;
using Xunit;
using static BraraNo.Tests.TestSupport;

namespace BraraNo.Tests
{
    public class XmlRpcTests : IDisposable
    {
        static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Listed in ordinal order, which the test compares against: uppercase sorts before
        /// lowercase, so "Homegear" comes after "HomeMaticVirtualDevices" ('M' before 'g').
        /// </summary>
        static readonly string[] SixIds = { "EASY_APP__BidCos_RF", "EASY_APP__BidCos_Wired", "EASY_APP__HomeMaticInternalDevices", "EASY_APP__HomeMaticIp", "EASY_APP__HomeMaticVirtualDevices", "EASY_APP__Homegear" };
        readonly string _dir = TempDir("XmlRpcTests");
        readonly CcuRpcServer _ccu;
        /// <summary>
        /// A property and not a field, because every test works on the one shared
        /// RpcService.Instance.
        /// </summary>
        RpcService Service => RpcService.Instance;

        public XmlRpcTests()
        {
            // UseDataFolder sets both the device and the store folder and reopens the store, so
            // the settings saved next land in this test's folder.
            UseDataFolder(_dir);
            var settings = SettingsRepository.Get(false);
            settings.Ccu = new CCU { ID = Guid.NewGuid(), IP = "127.0.0.2", ModelDescription = "HomeMatic Central TEST0001" };
            SettingsRepository.Save(settings);
            // The unit on 127.0.0.2, so a running stand-in program does not get in the way.
            _ccu = new CcuRpcServer(Data, "127.0.0.2");
        }

        public void Dispose()
        {
            Service.Shutdown();
            _ccu.Dispose();
            MarcelloDatabase.Reset();
        }

        /// <summary>
        /// Saves a BidCos-RF parameter for serial TEST0001 at once and returns it, so a test can
        /// reload it later by ID and compare Value and LastValue.
        /// </summary>
        static ParameterDescription Parameter(string channel, string key, string value)
        {
            var p = new ParameterDescription { ID = Guid.NewGuid(), CcuSerialNo = "TEST0001", Interface = "BidCos-RF", ChannelAddress = channel, ValueKey = key, Value = value };
            ParameterDescriptionRepository.Save(p);
            return p;
        }

        [Fact]
        public void Start_registers_six_interfaces_gets_the_unknown_devices_and_Shutdown_deinits()
        {
            var got = new ConcurrentDictionary<string, System.Collections.Generic.List<DeviceDescription>>();
            RpcService.OnNewDevicesEvent onNew = (id, list) => got[id] = list;
            Service.OnNewDevices += onNew;
            // listDevices tells the unit this one is known, so it is not sent again.
            DeviceRepository.Save(new DeviceDescription { Address = "MEQ0234567", Version = 27, DeviceType = "HM-LC-Sw1-FM" });
            try
            {
                Service.Start();

                Assert.True(Service.ServiceRunning);
                // Shows that Start initialised exactly these six interfaces on the unit.
                Assert.Equal(SixIds, _ccu.CallbackIds().OrderBy(x => x, StringComparer.Ordinal));
                Assert.Equal(7, Service.Proxys.Count); // CUxD answers, but gets no init
                var rf = got["EASY_APP__BidCos_RF"];
                // The order from the unit is kept: each parent comes before its channels.
                Assert.Equal(new[] { "LEQ0123456", "LEQ0123456:0", "LEQ0123456:4", "MEQ0234567:0", "MEQ0234567:1" }, rf.Select(d => d.Address));
                // rf[2] is LEQ0123456:4; its description is read through the string indexer,
                // Paramsets and Parent, the address before the colon.
                Assert.Equal("CLIMATECONTROL_RT_TRANSCEIVER", rf[2]["TYPE"]);
                Assert.Equal(new[] { "MASTER", "VALUES", "LINK" }, rf[2].Paramsets);
                Assert.Equal("LEQ0123456", rf[2].Parent);
                Assert.Equal(3, got["EASY_APP__HomeMaticIp"].Count);
                // The protocol name HmIP-RF must map to the same instance as HomeMaticIpProxy.
                Assert.Same(Service.HomeMaticIpProxy, Service.GetProxyByProtocol("HmIP-RF"));

                Service.Shutdown();
                Assert.False(Service.ServiceRunning);
                // Shutdown must deinit every interface, which empties the unit's callback list.
                Assert.Empty(_ccu.CallbackIds());
            }
            finally { Service.OnNewDevices -= onNew; }
        }

        [Fact]
        public void Event_stores_the_value_keeping_the_old_one_but_not_for_special_keys()
        {
            // Stored under the fully qualified key, yet the event below sends plain
            // SET_TEMPERATURE for the same address, and the test expects that event to update this
            // parameter.
            var temp = Parameter("LEQ0123456:4", "BidCos-RF.LEQ0123456:4.SET_TEMPERATURE", "20");
            // TRANSPORT_STATE is reported through OnCcuNotified, but its stored value must stay
            // STOP.
            var transport = Parameter("LEQ0123456:4", "TRANSPORT_STATE", "STOP");
            var notified = new ConcurrentQueue<string>();
            var saved = new ManualResetEventSlim();
            RpcService.OnCcuNotifiedEvent onNotified = (id, a, k, v) => notified.Enqueue(id + " " + k + "=" + Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
            RpcService.OnValueSavedEvent onSaved = (id, a, k, v) => saved.Set();
            Service.OnCcuNotified += onNotified;
            Service.OnValueSaved += onSaved;
            try
            {
                Service.Start();
                // Cleared so the later check proves that the incoming events themselves stamped
                // the date.
                Service.LastXmlRpcResponseDate = DateTime.MinValue;

                // A GET on the unit's /event makes it send an event to the registered callback;
                // its plain-text answer is compared verbatim.
                Assert.Equal("OK 1\n", Http.GetStringAsync("http://127.0.0.2:2001/event?address=LEQ0123456:4&key=TRANSPORT_STATE&value=PLAY").Result);
                Http.GetStringAsync("http://127.0.0.2:2001/event?address=LEQ0123456:4&key=SET_TEMPERATURE&value=22.5").Wait();

                // Waits up to 5000 ms for OnValueSaved before the store is read.
                Assert.True(saved.Wait(5000));
                // Notifications come in event order; invariant formatting gives "22.5" whatever
                // the machine culture.
                Assert.Equal(new[] { "EASY_APP__BidCos_RF TRANSPORT_STATE=PLAY", "EASY_APP__BidCos_RF SET_TEMPERATURE=22.5" }, notified);
                Assert.True(Service.LastXmlRpcResponseDate > DateTime.Now.AddMinutes(-1));
                var stored = ParameterDescriptionRepository.Get(temp.ID);
                Assert.Equal("22.5", stored.Value);
                // The earlier value 20 moves to LastValue when 22.5 is stored.
                Assert.Equal("20", stored.LastValue);
                Assert.Equal("STOP", ParameterDescriptionRepository.Get(transport.ID).Value);
            }
            finally
            {
                Service.OnCcuNotified -= onNotified;
                Service.OnValueSaved -= onSaved;
            }
        }

        [Fact]
        public void SyncWithCcu_reads_the_tiles_parameters_and_skips_a_failing_one()
        {
            var failing = Parameter("LEQ0123456:4", "NO_SUCH_KEY", "x");
            var shown = Parameter("LEQ0123456:4", "ACTUAL_TEMPERATURE", "20");
            var offGrid = Parameter("MEQ0234567:1", "STATE", "1");
            // 3 columns times 4 rows gives 12 tiles, numbered 0 to 11, so ItemNo 12 lies off the
            // grid.
            var view = new View { ID = Guid.NewGuid(), Name = "Wohnen", Layout = new EasyDisplayLayout { Columns = 3, Rows = 4 } };
            ViewRepository.Save(view);
            GridDisplayItemRepository.Save(new GridDisplayItem { ID = Guid.NewGuid(), ViewId = view.ID, ItemNo = 0, ParameterIdToShow = failing.ID });
            GridDisplayItemRepository.Save(new GridDisplayItem { ID = Guid.NewGuid(), ViewId = view.ID, ItemNo = 11, ParameterIdToShow = shown.ID });
            GridDisplayItemRepository.Save(new GridDisplayItem { ID = Guid.NewGuid(), ViewId = view.ID, ItemNo = 12, ParameterIdToShow = offGrid.ID });
            Service.Start();

            // Reads the values of the view's tiles from the unit: ACTUAL_TEMPERATURE comes back as
            // 21.5.
            DeviceRepository.SyncWithCcu(SettingsRepository.Get(false), view.ID);

            var read = ParameterDescriptionRepository.Get(shown.ID);
            Assert.Equal("21.5", read.Value);
            Assert.Equal("20", read.LastValue);
            // The failing read keeps its old value and does not stop tile 11 from being read.
            Assert.Equal("x", ParameterDescriptionRepository.Get(failing.ID).Value);
            // The tile at ItemNo 12 is outside the grid, so its parameter is not read.
            Assert.Equal("1", ParameterDescriptionRepository.Get(offGrid.ID).Value);
        }

        [Fact]
        public void RestartIfNeeded_restarts_on_force_stale_callbacks_or_the_flag_but_never_for_the_cloud()
        {
            Service.Start(); // the unit's listDevices call stamps LastXmlRpcResponseDate
            // Just after Start the date is fresh and the flag is unset, so nothing restarts.
            Assert.False(Service.RestartIfNeeded());
            Assert.True(Service.RestartIfNeeded(true));

            // Five minutes and one second back, which the test expects to count as stale.
            Service.LastXmlRpcResponseDate = DateTime.Now.AddMinutes(-5).AddSeconds(-1);
            Assert.True(Service.RestartIfNeeded());
            // After the restart the six interfaces are registered again.
            Assert.Equal(SixIds.Length, _ccu.CallbackIds().Length);

            var settings = SettingsRepository.Get(false);
            settings.NeedRestartXmlRpc = true;
            SettingsRepository.Save(settings);
            Assert.True(Service.RestartIfNeeded());
            // A restart caused by the flag also clears it in the saved settings.
            Assert.False(SettingsRepository.Get(false).NeedRestartXmlRpc);

            // A unit reached through the cloud name: no proxy is initialised, nothing restarts.
            Service.Shutdown();
            settings = SettingsRepository.Get(false);
            settings.Ccu.CloudMaticId = 4711;
            SettingsRepository.Save(settings);
            Service.Start();
            // With CloudMaticId set, Start creates no proxy and registers no callback on the unit.
            Assert.Empty(Service.Proxys);
            Assert.Empty(_ccu.CallbackIds());
            Assert.False(Service.RestartIfNeeded(true));
        }

        [Fact]
        public void Start_returns_when_the_unit_sends_no_callback()
        {
            _ccu.Dispose(); // no unit, so no listDevices call stamps LastXmlRpcResponseDate
            Service.LastXmlRpcResponseDate = DateTime.MinValue;
            Service.Start();
            Assert.True(Service.ServiceRunning);
            // Even with the date at MinValue, RestartIfNeeded reports no restart when no unit
            // answered.
            Assert.False(Service.RestartIfNeeded());
        }

        /// <summary>
        /// Only members marked XmlRpcExposed can be called; hidden lacks the mark, so calling it
        /// must give fault -32601.
        /// </summary>
        [XmlRpcExposed]
        public class Echo
        {
            [XmlRpcExposed]
            public object echo(object value) => value;

            [XmlRpcExposed]
            public int twice(int value) => 2 * value;

            public string hidden() => "";
        }

        [Fact]
        public void Server_reads_and_writes_the_value_types_multicall_faults_and_GET()
        {
            var port = FreePort();
            var server = new XmlRpcServer(IPAddress.Loopback, port);
            // Registered under an empty prefix, so method names are called without one.
            server.Add("", new Echo());
            NameValueCollection query = null;
            // Receives the parsed query string of a plain GET on the listener URL.
            server.OnGetRequest += (q, raw) => query = q;
            server.Start();
            try
            {
                string Post(string call) => Http.PostAsync(server.HttpListenerUrl, new StringContent(call, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;

                // The struct covers each value type: int must come back as i4, a value with no
                // type tag as string, and "&amp;" is decoded and encoded again.
                var answer = XDocument.Parse(Post("<?xml version=\"1.0\"?><methodCall><methodName>echo</methodName><params><param><value><struct>"
                    + "<member><name>i</name><value><i4>-7</i4></value></member><member><name>n</name><value><int>8</int></value></member>"
                    + "<member><name>d</name><value><double>21.5</double></value></member><member><name>b</name><value><boolean>1</boolean></value></member>"
                    + "<member><name>s</name><value><string>a&amp;b</string></value></member><member><name>u</name><value>frei</value></member>"
                    + "<member><name>a</name><value><array><data><value><i4>1</i4></value><value><boolean>0</boolean></value></data></array></value></member>"
                    + "</struct></value></param></params></methodCall>"));
                // Keys each member by name and takes the typed element inside its value, such as
                // i4 or string.
                var members = answer.Descendants("member").ToDictionary(m => (string)m.Element("name"), m => m.Element("value").Elements().First());
                Assert.Equal(("i4", "-7"), (members["i"].Name.LocalName, members["i"].Value));
                Assert.Equal(("i4", "8"), (members["n"].Name.LocalName, members["n"].Value));
                Assert.Equal(("double", "21.5"), (members["d"].Name.LocalName, members["d"].Value));
                Assert.Equal(("boolean", "1"), (members["b"].Name.LocalName, members["b"].Value));
                Assert.Equal(("string", "a&b"), (members["s"].Name.LocalName, members["s"].Value));
                Assert.Equal(("string", "frei"), (members["u"].Name.LocalName, members["u"].Value));
                Assert.Equal(new[] { "i4:1", "boolean:0" }, members["a"].Descendants("value").Select(v => v.Elements().First().Name.LocalName + ":" + v.Value));

                // multicall: a converted argument, an unknown and an unexposed method give per-call faults
                var multi = XDocument.Parse(Post("<methodCall><methodName>system.multicall</methodName><params><param><value><array><data>"
                    + "<value><struct><member><name>methodName</name><value>twice</value></member><member><name>params</name><value><array><data><value><string>21</string></value></data></array></value></member></struct></value>"
                    + "<value><struct><member><name>methodName</name><value>hidden</value></member><member><name>params</name><value><array><data/></array></value></member></struct></value>"
                    + "</data></array></value></param></params></methodCall>"));
                var results = multi.Root.Element("params").Element("param").Element("value").Element("array").Element("data").Elements("value").ToList();
                // twice gets the string "21", converted to int, and answers 42.
                Assert.Equal("42", results[0].Descendants("i4").Single().Value);
                // The unexposed call yields a fault struct in its slot of the result array, while
                // the first call still succeeds.
                Assert.Contains(results[1].Descendants("member"), m => (string)m.Element("name") == "faultCode" && m.Element("value").Value == "-32601");

                // An unknown method in a single call gives a fault response instead of params.
                var fault = XDocument.Parse(Post("<methodCall><methodName>nothere</methodName></methodCall>"));
                Assert.NotNull(fault.Root.Element("fault"));

                Http.GetStringAsync(server.HttpListenerUrl + "?cmd=open&id=5").Wait();
                // The GET reaches OnGetRequest with its query parsed, so "cmd" reads "open".
                Assert.Equal("open", query["cmd"]);
            }
            finally { server.Stop(); }
            // Stop must leave ServerRunning false.
            Assert.False(server.ServerRunning);
        }
    }
}
