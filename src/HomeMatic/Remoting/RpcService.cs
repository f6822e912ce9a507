/*
 * Hosts an XML-RPC callback server on the local IP and fixed ServicePort, exposing the methods
 * marked XmlRpcExposed so a CCU can push value events and device-list changes. Start builds one
 * RpcProxy per CCU interface from the configured CCU URL and registers this service with those
 * that are reachable. The exposed callbacks refresh LastXmlRpcResponseDate, raise the public
 * events and may persist values in the background. RestartIfNeeded uses that timestamp and the
 * saved settings to decide whether to run Shutdown and then Start again. The class is reached as a
 * lazily created singleton through Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using BraraNo.XmlRpc;
using BraraNo.Shared;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;

namespace HomeMatic.Remoting
{
    [XmlRpcExposed]
    public class RpcService
    {
        public delegate void OnCcuNotifiedEvent(string interfaceId, string address, string valueKey, object value);
        public delegate void OnDeleteDevicesEvent(string interfaceId, List<string> deletedDeviceAddresses);
        public delegate void OnGetRequestEvent(NameValueCollection keyValues, string rawUrl);
        public delegate void OnNewDevicesEvent(string interfaceId, List<DeviceDescription> newDevices);
        public delegate void OnReaddedDevicesEvent(string interfaceId, List<string> readdedDevicesAddresses);
        public delegate void OnValueSavedEvent(string interfaceId, string address, string valueKey, object value);

        /// <summary>
        /// Address of this machine, resolved once in the constructor; the server binds to it and
        /// ServiceUrl advertises it.
        /// </summary>
        public string LocalIp;

        public event OnGetRequestEvent OnGetRequest;
        public event OnCcuNotifiedEvent OnCcuNotified;
        public event OnDeleteDevicesEvent OnDeleteDevices;
        public event OnNewDevicesEvent OnNewDevices;
        public event OnReaddedDevicesEvent OnReaddedDevices;
        public event OnValueSavedEvent OnValueSaved;
        public static readonly int ServicePort = 2016;

        private XmlRpcServer server;
        private static RpcService instance;
        /// <summary>
        /// When true, Start takes the callback host from the selected CCU instead of the saved
        /// settings; the Instance getter clears it on every access.
        /// </summary>
        public bool FromEasyConfig = false;
        /// <summary>
        /// Refreshed by every exposed callback and read by RestartIfNeeded to decide whether the
        /// callback link needs restarting.
        /// </summary>
        public DateTime LastXmlRpcResponseDate { get; set; }

        public static RpcService Instance
        {
            // Creates the instance on first use, not thread-safely; each call also resets
            // FromEasyConfig, so a caller must set it after reading Instance and before Start.
            get
            {
                if (instance == null)
                {
                    instance = new RpcService();
                }
                instance.FromEasyConfig = false;
                return instance;
            }
        }

        /// <summary>
        /// Does nothing until the singleton exists. Otherwise it stops this service, replaces the
        /// singleton with a fresh object (FromEasyConfig false) and starts that one, so earlier
        /// references and event subscriptions stay on the old object.
        /// </summary>
        public void Reinstanciate()
        {
            if (instance != null)
            {
                this.Shutdown();
                instance = new RpcService();
                instance.Start();
            }
        }

        /// <summary>
        /// Registers this object under an empty name, so the exposed methods answer at the server
        /// root that ServiceUrl points to.
        /// </summary>
        private RpcService()
        {
            LocalIp = IpHelper.GetLocalIp();
            this.server = new XmlRpcServer(IPAddress.Parse(LocalIp), ServicePort);
            this.server.Add(string.Empty, this);
        }        

        /// <summary>
        /// The callback URL handed to each proxy's Init, built from LocalIp and ServicePort.
        /// </summary>
        public string ServiceUrl
        {
            get
            {
                return string.Format("http://{0}:{1}/", LocalIp, ServicePort);
            }
        }

        public string HttpServerUrl
        {
            get
            {
                return this.server.HttpListenerUrl;
            }
        }

        public bool ServiceRunning
        {
            get
            {
                return this.server.ServerRunning;
            }
        }

        /// <summary>
        /// True when the callback URL is not the remote-access host checked in Start;
        /// RestartIfNeeded compares it with the saved CCU flag.
        /// </summary>
        public bool InternalConnection { get; private set; }

        /// <summary>
        /// Holds only the proxies that were reachable after Init in the last Start; Shutdown walks
        /// this list.
        /// </summary>
        public List<RpcProxy> Proxys { get; private set; }

        public RpcProxy Proxy { get; private set; }
        public RpcProxy HomeGearProxy { get; private set; }
        public RpcProxy HomeMaticIpProxy { get; private set; }
        public RpcProxy CuxDProxy { get; private set; }
        public RpcProxy WiredProxy { get; private set; }
        public RpcProxy VirtualDevicesProxy { get; private set; }
        public RpcProxy InternalDevicesProxy { get; private set; }

        /// <summary>
        /// Maps an interface protocol name to its proxy. Unknown names fall back to Proxy, and no
        /// case returns InternalDevicesProxy.
        /// </summary>
        public RpcProxy GetProxyByProtocol(string protocol)
        {
            switch (protocol)
            {
                case ("BidCos-RF"):
                    return this.Proxy;
                case ("HmIP-RF"):
                    return this.HomeMaticIpProxy;
                case ("CUxD"):                    
                    return this.CuxDProxy;
                case ("Homegear"):
                    return this.HomeGearProxy;
                case ("BidCos-Wired"):
                    return this.WiredProxy;
                case ("VirtualDevices"):
                    return this.VirtualDevicesProxy;
                default:
                    return this.Proxy;
            }
        }

        public void Start()
        {
            // Skips everything while the server is already running, so a repeated Start keeps the
            // existing proxies.
            if (!server.ServerRunning)
            {
                server.Start();
                InternalConnection = false;
                var settings = SettingsRepository.Get(false);
                var callBack = new Uri(settings.CcuUrl);                

                // The CCU chosen through CustomClass overrides the saved URL, though the
                // credentials below still come from settings.
                if (FromEasyConfig)
                    callBack = new Uri(CustomClass.GetInstance().SelectedCcu.CcuUrl);

                // Every proxy targets the callback host, each on its own fixed port.
                string wiredProxyUrl = string.Format("http://{0}:{1}/", callBack.Host, 2000);
                string rfProxyUrl = string.Format("http://{0}:{1}/", callBack.Host, 2001);
                string HomeGearProxyUrl = string.Format("http://{0}:{1}/", callBack.Host, 2003);
                string homeMaticIpProxyUrl = string.Format("http://{0}:{1}/", callBack.Host, 2010);
                string cuxdProxyUrl = string.Format("http://{0}:{1}/", callBack.Host, 8701);
                string virtualDevicesProxyUrl = string.Format("http://{0}:{1}/groups", callBack.Host, 9292);
                string internalDevicesProxyUrl = string.Format("http://{0}:{1}/", callBack.Host, 2002);

                // For the remote-access host the RF proxy switches to https on another port and
                // InternalConnection stays false, which means the loop below adds no proxy to
                // Proxys.
                if (callBack.AbsoluteUri.Contains("meine-homematic.de"))
                {
                    InternalConnection = false;
                    rfProxyUrl = string.Format("https://{0}:{1}/", callBack.Host, 4431);
                    HomeGearProxyUrl = string.Format("http://{0}:{1}/", callBack.Host, 2003);
                }
                else
                {
                    InternalConnection = true;
                }                
                
                List<RpcProxy> lstProxys = new List<RpcProxy>();
                RpcProxy proxy = null;

                if (wiredProxyUrl != "")
                {
                    proxy = new RpcProxy(wiredProxyUrl, RpcProxy.XmlRpcProxyType.Wired);
                    proxy.Interface = "EASY_APP__BidCos_Wired";
                    lstProxys.Add(proxy);
                }
                this.WiredProxy = proxy;

                if (rfProxyUrl != "")
                {
                    proxy = new RpcProxy(rfProxyUrl, RpcProxy.XmlRpcProxyType.Homematic);
                    proxy.Interface = "EASY_APP__BidCos_RF";
                    lstProxys.Add(proxy);
                }
                this.Proxy = proxy;

                if (HomeGearProxyUrl != "")
                {
                    proxy = new RpcProxy(HomeGearProxyUrl, RpcProxy.XmlRpcProxyType.Homegear);
                    proxy.Interface = "EASY_APP__Homegear";
                    lstProxys.Add(proxy);
                }
                this.HomeGearProxy = proxy;

                if (cuxdProxyUrl != "")
                {
                    proxy = new RpcProxy(cuxdProxyUrl, RpcProxy.XmlRpcProxyType.CUxD);
                    proxy.Interface = "EASY_APP__CUxD";
                    lstProxys.Add(proxy);
                }
                this.CuxDProxy = proxy;

                if (homeMaticIpProxyUrl != "")
                {
                    proxy = new RpcProxy(homeMaticIpProxyUrl, RpcProxy.XmlRpcProxyType.HomematicIp);
                    proxy.Interface = "EASY_APP__HomeMaticIp";
                    lstProxys.Add(proxy);
                }
                this.HomeMaticIpProxy = proxy;

                if (virtualDevicesProxyUrl != "")
                {
                    proxy = new RpcProxy(virtualDevicesProxyUrl, RpcProxy.XmlRpcProxyType.VirtualDevices);
                    proxy.Interface = "EASY_APP__HomeMaticVirtualDevices";
                    lstProxys.Add(proxy);
                }
                this.VirtualDevicesProxy = proxy;

                if (internalDevicesProxyUrl != "")
                {
                    proxy = new RpcProxy(internalDevicesProxyUrl, RpcProxy.XmlRpcProxyType.InternalDevices);
                    proxy.Interface = "EASY_APP__HomeMaticInternalDevices";
                    lstProxys.Add(proxy);
                }
                this.InternalDevicesProxy = proxy;

                // Each proxy gets the CCU credentials and a 10 s timeout for Init. Only when the
                // connection is internal is it registered, then kept with a 15 s timeout if
                // reachable. A failing proxy is logged and skipped without aborting the others.
                Proxys = new List<RpcProxy>();
                foreach (var p in lstProxys)
                {
                    try
                    {
                        p.Username = settings.Ccu.CloudMaticUsername;
                        p.Password = settings.Ccu.CloudMaticPassword;
                        p.Timeout = 10000;

                        if (InternalConnection)
                        {
                            // The CUxD interface is never sent Init here but is still kept when it
                            // reports itself reachable.
                            if(!p.Interface.Contains("CUxD"))
                                p.Init(ServiceUrl, p.Interface);
                            if (p.Reachble)
                            {
                                p.Timeout = 15000;
                                Proxys.Add(p);
                            }
                        }                        
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("Error initializing proxy " + p.Interface + ": " + ex.Message);
                    }
                }

                // Removing before adding keeps the handler subscribed exactly once across repeated
                // Start calls.
                server.OnGetRequest -= Server_OnGetRequest;
                server.OnGetRequest += Server_OnGetRequest;

                // Restarts at once if the saved settings already demand it. The timestamp written
                // by RestartIfNeeded stops the nested Start from triggering another restart on the
                // stale-timestamp check.
                RestartIfNeeded(false, settings);
            }
        }

        /// <summary>
        /// Stops the server, then for each reachable proxy calls Init again with an empty interface
        /// id under a short 3 s timeout, restoring 15 s afterwards.
        /// </summary>
        public void Shutdown()
        {
            server.Stop();
            server.OnGetRequest -= Server_OnGetRequest;
            if (Proxys != null)
            {
                foreach (var p in Proxys)
                {
                    if (p.Reachble)
                    {
                        p.Timeout = 3000;
                        p.Init(ServiceUrl, "");
                        p.Timeout = 15000;
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to stored settings, and then to the selected CCU when none is saved. It
        /// returns false without restarting when the CCU is not marked internal.
        /// </summary>
        public bool RestartIfNeeded(bool force = false, BraraNo.Shared.BL.Settings settings = null)
        {
            var sett = settings ?? SettingsRepository.Get(false);
            if (sett.Ccu == null)
                sett.Ccu = CustomClass.GetInstance().SelectedCcu;

            if (!sett.Ccu.InternalConnection) return false;
            bool needStart = BraraNo.Shared.Helpers.DateTimeExtensions.DateTimeExtensions.FiveMinutesAgo(LastXmlRpcResponseDate);
            // Any one trigger restarts: the timestamp check, force, a change of internal/external
            // mode, or the saved NeedRestartXmlRpc flag.
            if (needStart || force || sett.Ccu.InternalConnection != this.InternalConnection || sett.NeedRestartXmlRpc)
            {
                // The flag is cleared and saved before the restart so that the RestartIfNeeded
                // call inside Start does not see it again.
                sett.NeedRestartXmlRpc = false;
                LastXmlRpcResponseDate = DateTime.Now; // else the Start below restarts again
                SettingsRepository.Save(sett);
                Console.WriteLine("==>> Restarting Xml-Rpc Service!");
                Shutdown();
                Start();
                return true;
            }
            else
            {
                Console.WriteLine("Not needed to restart the Xml-Rpc Service");
                return false;
            }
        }

        #region XmlRpcExposed Methods

        /// <summary>
        /// Value-change callback. It logs the change, refreshes the timestamp and raises
        /// OnCcuNotified synchronously on the server's thread. Unless the key is one of the special
        /// keys, it queues the value to be persisted, then returns an empty string as the reply.
        /// </summary>
        [XmlRpcExposed]
        public string Event(string interfaceId, string address, string valueKey, object value)
        {
            Console.WriteLine("Notify event for interface " + interfaceId + ": " + address + " == " + valueKey + " : " + (value?.ToString()));

            LastXmlRpcResponseDate = DateTime.Now;
            
            if (OnCcuNotified != null)
            {
                OnCcuNotified(interfaceId, address, valueKey, value);
            }

            if(!isSpecialValueKey(valueKey))
            {
                saveValueIfNeeded(interfaceId, address, valueKey, value);
            }

            return "";
        }

        /// <summary>
        /// Every stored parameter description matching address and key has its old Value moved to
        /// LastValue and the new value stored as a string. If two rows match and saving the second
        /// throws, the first stays saved, the error is logged, and OnValueSaved still fires once.
        /// The event runs on a thread-pool thread, after Event has already returned.
        /// </summary>
        private void saveValueIfNeeded(string interfaceId, string address, string valueKey, object value)
        {
            //We add in a task, so we dont block the rest of the function.
            Task.Run(() =>
            {
                var list = ParameterDescriptionRepository.GetByFilter(address, valueKey)?.ToList();
                bool changed = false;
                for (int i = 0; i < list.Count(); i++)
                {
                    try
                    {
                        list[i].LastValue = list[i].Value;
                        list[i].Value = EasyConvert.ToString(value);
                        ParameterDescriptionRepository.Save(list[i]);
                        changed = true;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                if (changed && OnValueSaved != null)
                {
                    OnValueSaved(interfaceId, address, valueKey, value);
                }
            });
        }

        /// <summary>
        /// The key is upper-cased before matching, so "Rgbw_State" becomes "RGBW_STATE" and counts
        /// as special, which makes Event skip persisting it.
        /// </summary>
        public bool isSpecialValueKey(string valueKey)
        {
            var specialvalues = new List<string>()
            {
                @"ENQUEUED_TRANSPORT_TITLE",
                @"TRANSPORT_STATE",
                @"CURRENT_ARTIST",
                @"RGBW_STATE",
                @"WHITE_STATE",
                @"COLOR_WHITE",
                @"RGBW_DISCO_MODE"
            };
            return specialvalues.Contains(valueKey.ToUpper());
        }
        
        /// <summary>
        /// Answers with one struct per stored device carrying only ADDRESS and VERSION, whatever
        /// interfaceId is passed.
        /// </summary>
        [XmlRpcExposed]
        public ArrayList listDevices(string interfaceId)
        {
            Console.WriteLine("LIST DEVICES EVENT INTERFACE " + interfaceId + " !");

            LastXmlRpcResponseDate = DateTime.Now;

            List<object> array = new List<object>();            
            var devices = DeviceRepository.GetAll().ToList() ?? new List<DeviceDescription>();            
            foreach (var d in devices)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                item.Add("ADDRESS", d.Address);
                item.Add("VERSION", d.Version);
                array.Add(item);
            }
            
            return new ArrayList(array);
        }

        [XmlRpcExposed]
        public string newDevices(string interfaceId, IList devices)
        {
            Console.WriteLine("NEW DEVICES EVENT INTERFACE " + interfaceId + " !");

            LastXmlRpcResponseDate = DateTime.Now;            

            List<DeviceDescription> deviceList = new List<DeviceDescription>();
            for (int i = 0; i < devices.Count; i++)
            {
                DeviceDescription device = new DeviceDescription();
                device.MapDeviceDescription((Hashtable)devices[i]);
                if (!deviceList.Contains(device))
                {
                    deviceList.Add(device);
                }
            }
            
            if (OnNewDevices != null)
            {
                OnNewDevices(interfaceId, deviceList);
            }

            return "";
        }

        [XmlRpcExposed]
        public string deleteDevices(string interfaceId, IList devices)
        {
            Console.WriteLine("DELETE DEVICES EVENT INTERFACE " + interfaceId + " !");

            LastXmlRpcResponseDate = DateTime.Now;

            List<string> deviceList = new List<string>();
            // Keeps the first occurrence of each address by its string form, so ["A","B","A"] is
            // passed on as ["A","B"].
            for (int i = 0; i < devices.Count; i++)
            {
                if (!deviceList.Contains(devices[i].ToString()))
                {
                    deviceList.Add(devices[i].ToString());
                }
            }

            if (OnDeleteDevices != null)
            {
                OnDeleteDevices(interfaceId, deviceList);
            }

            return "";
        }

        [XmlRpcExposed]
        public string updateDevice(string interfaceId, string address, int hint)
        {
            Console.WriteLine("UPDATE DEVICE EVENT INTERFACE " + interfaceId + " !");
            LastXmlRpcResponseDate = DateTime.Now;

            return "";
        }

        [XmlRpcExposed]
        public string readdedDevice(string interfaceId, IList readdedDevices)
        {
            Console.WriteLine("READDED DEVICES EVENT INTERFACE " + interfaceId + " !");
            LastXmlRpcResponseDate = DateTime.Now;

            List<string> devAddressList = new List<string>();
            // Same first-occurrence de-duplication as deleteDevices, but the result is forwarded
            // to OnReaddedDevices.
            for (int i = 0; i < readdedDevices.Count; i++)
            {
                if (!devAddressList.Contains(readdedDevices[i].ToString()))
                {
                    devAddressList.Add(readdedDevices[i].ToString());
                }
            }
            if (OnReaddedDevices != null)
            {
                OnReaddedDevices(interfaceId, devAddressList);
            }

            return "";
        }

        #endregion

        /// <summary>
        /// Forwards plain GET requests received by the XML-RPC server to subscribers of
        /// OnGetRequest; the handler is attached in Start and detached in Shutdown.
        /// </summary>
        void Server_OnGetRequest(NameValueCollection keyValues, string rawUrl)
        {
            if (OnGetRequest != null)
            {
                OnGetRequest(keyValues, rawUrl);
            }
        }
    }
}
