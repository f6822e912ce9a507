/*
 * Declares the callbacks a CCU interface makes into this app; each one gets the interfaceId this
 * app registered under with RpcProxy.Init.
 */
using System.Collections;
using System.Collections.Generic;
using BraraNo.Shared.BL;

namespace HomeMatic.Remoting
{
    /// <summary>
    /// The callbacks a CCU interface makes to this app.
    /// </summary>
    public interface IRpcServiceHandler
    {
        string NewDevices(string interfaceId, List<DeviceDescription> devices);
        /// <summary>
        /// Reports one changed value: the channel address, its value key and the new value.
        /// </summary>
        string Event(string interfaceId, string address, string valueKey, object value);
        ArrayList ListDevices(string interfaceId);
        string DeleteDevices(string interfaceId, string[] devices);
        string UpdateDevice(string interfaceId, string address, int hint);
    }
}
