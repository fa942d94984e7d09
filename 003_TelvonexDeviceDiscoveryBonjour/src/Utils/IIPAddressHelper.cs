/*
 * Declares IP address checks for IPAddress values and for strings, plus a listing of local
 * multicast interfaces with their addresses.
 */
namespace Telvonex.DeviceDiscovery.Bonjour.Utils {
  using System.Collections.Generic;
  using System.Net;

  internal interface IIPAddressHelper {
    bool IsLinkLocal(IPAddress address);

    bool IsIpAddress(string address);

    bool IsLinkLocalIpAddress(string address);

    IEnumerable<NetworkInterfaceWithAddresses> LocalMulticastInterfacesWithIpAddresses();
  }
}
