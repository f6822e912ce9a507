using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using BraraNo.Shared.BL;
using BraraNo.XmlRpc;

namespace HomeMatic.Remoting
{
    /// <summary>
    /// XML-RPC client for one interface of the CCU (BidCos-RF, HmIP-RF, Wired, …). Calls block;
    /// a fault answer throws XmlRpcFault, a network error or timeout throws its own exception.
    /// </summary>
    public class RpcProxy
    {
        public enum XmlRpcProxyType
        {
            Wired,
            Homematic,
            Homegear,
            CUxD,
            HomematicIp,
            VirtualDevices,
            InternalDevices
        }

        private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        private readonly string url;

        public RpcProxy(string url, XmlRpcProxyType type)
        {
            this.url = url;
        }

        /// <summary>
        /// The interface id this app registers under at the CCU (init).
        /// </summary>
        public string Interface { get; set; }

        /// <summary>
        /// Sent as HTTP basic authentication when set.
        /// </summary>
        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Milliseconds per call.
        /// </summary>
        public int Timeout { get; set; } = 10000;

        /// <summary>
        /// Registers callbackUrl at the interface under interfaceId; an empty interfaceId
        /// de-registers callbackUrl (init with the URL only).
        /// </summary>
        public void Init(string callbackUrl, string interfaceId)
        {
            if (string.IsNullOrEmpty(interfaceId))
                Call("init", callbackUrl);
            else
                Call("init", callbackUrl, interfaceId);
        }

        /// <summary>
        /// True when the interface answers an XML-RPC call (a fault answer counts as reachable).
        /// </summary>
        public bool Reachble
        {
            get
            {
                try
                {
                    Call("system.listMethods");
                    return true;
                }
                catch (XmlRpcFault)
                {
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the parameter's current value from the CCU through the running RpcService's
        /// proxy for the parameter's interface.
        /// </summary>
        public static object GetValue(ParameterDescription parameter)
        {
            var proxy = RpcService.Instance.GetProxyByProtocol(parameter.Interface);
            return proxy.Call("getValue", parameter.ChannelAddress, parameter.ValueKeyFiltered);
        }

        private object Call(string method, params object[] args)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            using (var cancel = new CancellationTokenSource(Timeout))
            {
                request.Content = new StringContent(XmlRpcValues.WriteCall(method, args), Encoding.UTF8, "text/xml");
                if (!string.IsNullOrEmpty(Username))
                {
                    var token = Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password));
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", token);
                }
                using (var response = client.SendAsync(request, cancel.Token).GetAwaiter().GetResult())
                {
                    response.EnsureSuccessStatusCode();
                    var body = response.Content.ReadAsStringAsync(cancel.Token).GetAwaiter().GetResult();
                    return XmlRpcValues.ReadResponse(body);
                }
            }
        }
    }
}
