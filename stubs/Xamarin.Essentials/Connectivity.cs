// Stand-in for the Xamarin.Essentials package: Connectivity, the device's network state, read off this machine's network interfaces.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public static partial class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
                NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;

        /// <summary>
        /// One entry per kind of working interface (loopback left out).
        /// </summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
                NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .Select(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionProfile.WiFi
                                : n.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? ConnectionProfile.Ethernet
                                : ConnectionProfile.Unknown)
                        .Distinct()
                        .ToList();
    }
}
