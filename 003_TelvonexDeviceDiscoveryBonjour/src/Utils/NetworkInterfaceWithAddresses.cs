/*
 * Pairs a local interface with its unicast addresses and answers two questions about them: which
 * IPv4 address the interface has, and whether another address falls in one of its IPv4 subnets.
 * IsOnSubnet checks each IPv4 address that has a mask.
 */
namespace Telvonex.DeviceDiscovery.Bonjour.Utils {
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Net.NetworkInformation;
  using System.Net.Sockets;

  /// <summary>
  /// A local network interface with its unicast addresses.
  /// </summary>
  internal class NetworkInterfaceWithAddresses {
    public NetworkInterfaceWithAddresses(NetworkInterface networkInterface, IList<UnicastIPAddressInformation> addresses) {
      this.NetworkInterface = networkInterface;
      this.Addresses = addresses;
    }

    public NetworkInterface NetworkInterface { get; }

    public IList<UnicastIPAddressInformation> Addresses { get; }

    public IPAddress IpV4Address {
      // Gives the first IPv4 address in list order, or null when the interface has only IPv6
      // addresses.
      get { return this.Addresses.Select(a => a.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork); }
    }

    /// <summary>
    /// Whether a sender's address lies in one of this interface's IPv4 subnets.
    /// </summary>
    public bool IsOnSubnet(IPAddress address) {
      var bytes = address.GetAddressBytes();
      foreach (var information in this.Addresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork && a.IPv4Mask != null)) {
        var local = information.Address.GetAddressBytes();
        var mask = information.IPv4Mask.GetAddressBytes();
        if (bytes.Length == 4 && Enumerable.Range(0, 4).All(i => (bytes[i] & mask[i]) == (local[i] & mask[i]))) {
          return true;
        }
      }
      return false;
    }
  }
}
