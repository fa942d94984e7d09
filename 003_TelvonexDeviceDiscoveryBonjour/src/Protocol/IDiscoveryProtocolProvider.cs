/*
 * Declares a provider that maps network interfaces with their addresses to a list of discovery
 * protocols.
 */
namespace Telvonex.DeviceDiscovery.Bonjour.Protocol {
  using System.Collections.Generic;
  using Telvonex.DeviceDiscovery.Bonjour.Utils;
  internal interface IDiscoveryProtocolProvider {
    IList<IDiscoveryProtocol> Provide(IEnumerable<NetworkInterfaceWithAddresses> networkInterfaces);
  }
}
