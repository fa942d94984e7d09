/*
 * Turns the interfaces it is given into mDNS discovery protocols, one per interface with an IPv4
 * address. Each protocol gets its own BonjourParser but shares the provider's single
 * IPAddressHelper.
 */
namespace Telvonex.DeviceDiscovery.Bonjour.Protocol {
  using System.Collections.Generic;
  using System.Linq;
  using Telvonex.DeviceDiscovery.Bonjour.Discovery.MDNS;
  using Telvonex.DeviceDiscovery.Bonjour.Discovery.MDNS.Parser;
  using Telvonex.DeviceDiscovery.Bonjour.Utils;

  /// <summary>
  /// One mDNS protocol per network interface that has an IPv4 address.
  /// </summary>
  internal class DiscoveryProtocolProvider : IDiscoveryProtocolProvider {
    private readonly IIPAddressHelper ipAddressHelper = new IPAddressHelper();

    public IList<IDiscoveryProtocol> Provide(IEnumerable<NetworkInterfaceWithAddresses> networkInterfaces) {
      // Interfaces with only IPv6 addresses are dropped, and ToList builds each protocol exactly
      // once.
      return networkInterfaces
        .Where(nic => nic.IpV4Address != null)
        .Select(nic => (IDiscoveryProtocol)new MulticastDiscoveryProtocol(nic, new BonjourParser(), this.ipAddressHelper))
        .ToList();
    }
  }
}
