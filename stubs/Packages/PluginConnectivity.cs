// Stand-in for the Xam.Plugin.Connectivity package (not served here): reports whether the
// device has a network connection, as the Android stand-in's device says.
namespace Plugin.Connectivity
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    sealed class ConnectivityImplementation : IConnectivity
    {
        public bool IsConnected => AndroidStub.Device.IsConnected;
    }
}
