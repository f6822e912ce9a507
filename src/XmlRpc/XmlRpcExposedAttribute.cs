using System;

namespace BraraNo.XmlRpc
{
    /// <summary>
    /// Marks a handler class and the methods of it that XmlRpcServer may call. Only marked methods
    /// are reachable; the XML-RPC method name matches the method name ignoring case.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class XmlRpcExposedAttribute : Attribute
    {
    }
}
