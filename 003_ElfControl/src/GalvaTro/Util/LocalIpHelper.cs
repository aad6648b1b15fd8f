using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GalvaTro.Util
{
    public static class LocalIpHelper
    {
        /// <summary>
        /// This machine's IPv4 address on the local network: the first one of an interface that
        /// is up, is not loopback or a tunnel and has a default gateway; failing that, of any
        /// such interface. Null when there is none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up &&
                            x.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                            x.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .ToList();

            var withGateway = interfaces.Where(x => x.GetIPProperties().GatewayAddresses
                .Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork && !g.Address.Equals(IPAddress.Any)));

            return FirstIPv4(withGateway) ?? FirstIPv4(interfaces);
        }

        private static string FirstIPv4(System.Collections.Generic.IEnumerable<NetworkInterface> interfaces)
        {
            foreach (var item in interfaces)
            {
                var address = item.GetIPProperties().UnicastAddresses
                    .Select(x => x.Address)
                    .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(x));
                if (address != null) return address.ToString();
            }
            return null;
        }
    }
}
