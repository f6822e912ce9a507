// Stand-in for the ModernHttpClient package (not served here): its native handler, which here
// hands every request on to the framework's HttpClientHandler.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
