// Stand-in for the plug-in Xam.Plugin.Connectivity (not served here): only the member the app calls.
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }

    public class Connectivity
    {
        private bool? connected;

        // The machine's network interfaces answer, unless a test has set it to take the offline paths.
        public bool IsConnected
        {
            get { return connected ?? NetworkInterface.GetIsNetworkAvailable(); }
            set { connected = value; }
        }
    }
}
