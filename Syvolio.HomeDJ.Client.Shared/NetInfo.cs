/*
 * Picks the first network interface that is up, is not loopback and has a non-zero IPv4 gateway.
 * It keeps that gateway and the first IPv4 unicast address of the same interface. Both properties
 * stay null when no interface qualifies.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Syvolio.HomeDJ.Client.Shared
{
    /// <summary>Local IPv4 address and gateway of the first active network interface that has a gateway.</summary>
    public class NetInfo
    {
        public IPAddress GatewayIP { get; private set; }
        public IPAddress LocalIP { get; private set; }

        public static NetInfo Load()
        {
            var info = new NetInfo();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                var properties = nic.GetIPProperties();
                var gateway = properties.GatewayAddresses.Select(g => g.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !a.Equals(IPAddress.Any));
                if (gateway == null)
                    continue;
                info.GatewayIP = gateway;
                // This can be null even though GatewayIP is set, if the chosen interface has no
                // IPv4 unicast address.
                info.LocalIP = properties.UnicastAddresses.Select(u => u.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                break;
            }
            return info;
        }
    }
}
