/*
 * Implements IRpcServiceHandler as a no-op: each callback ignores its arguments and returns an
 * empty string, while ListDevices returns an empty list.
 */
using System.Collections;
using System.Collections.Generic;
using BraraNo.Shared.BL;

namespace HomeMatic.Remoting
{
    public class RpcServiceHandler : IRpcServiceHandler
    {
        public string NewDevices(string interfaceId, List<DeviceDescription> devices)
        {
            return "";
        }

        public string Event(string interfaceId, string address, string valueKey, object value)
        {
            return "";
        }

        public ArrayList ListDevices(string interfaceId)
        {
            return new ArrayList();
        }

        public string DeleteDevices(string interfaceId, string[] devices)
        {
            return "";
        }
        public string UpdateDevice(string interfaceId, string address, int hint)
        {
            return "";
        }
    }
}
