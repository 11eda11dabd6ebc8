// Stand-in for the Connectivity plugin: the device's network switch, on unless switched off.
namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public sealed class ConnectivityImplementation
    {
        /// <summary>
        /// Whether the device has a network; the screen host and tests switch it.
        /// </summary>
        public bool IsConnected { get; set; } = true;
    }
}
