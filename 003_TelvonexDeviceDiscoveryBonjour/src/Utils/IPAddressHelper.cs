/*
 * Classifies addresses as link-local or parseable, and lists the local interfaces to discover on,
 * each with its unicast addresses. The interface filter is fixed in the constructor, so
 * LocalMulticastInterfacesWithIpAddresses always uses the choice made there. IsLinkLocalIpAddress
 * parses the text and then calls IsLinkLocal, so unparseable text gives false.
 */
namespace Telvonex.DeviceDiscovery.Bonjour.Utils {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Net.NetworkInformation;
  using System.Net.Sockets;

  internal class IPAddressHelper : IIPAddressHelper {
    private readonly Func<NetworkInterface, bool> interfaceFilter;

    /// <param name="interfaceFilter">The interfaces to discover on; by default the one that the
    /// environment variable DEVICE_DISCOVERY_INTERFACE names (e.g. lo), else every interface that is up,
    /// supports multicast and is not the loopback.</param>
    public IPAddressHelper(Func<NetworkInterface, bool> interfaceFilter = null) {
      // The variable is read only once, here, so changing it later has no effect on this instance.
      var onlyInterface = Environment.GetEnvironmentVariable("DEVICE_DISCOVERY_INTERFACE");
      // A filter passed by the caller wins over the variable, and an empty variable counts as
      // unset.
      this.interfaceFilter = interfaceFilter ?? (!string.IsNullOrEmpty(onlyInterface)
        ? (Func<NetworkInterface, bool>)(nic => nic.Name == onlyInterface)
        : nic => nic.OperationalStatus == OperationalStatus.Up && nic.SupportsMulticast && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback);
    }

    public bool IsLinkLocal(IPAddress address) {
      if (address.AddressFamily == AddressFamily.InterNetworkV6) {
        return address.IsIPv6LinkLocal;
      }
      var bytes = address.GetAddressBytes();
      return bytes[0] == 169 && bytes[1] == 254;
    }

    public bool IsIpAddress(string address) {
      return IPAddress.TryParse(address, out _);
    }

    public bool IsLinkLocalIpAddress(string address) {
      return IPAddress.TryParse(address, out var ipAddress) && IsLinkLocal(ipAddress);
    }

    /// <summary>
    /// An interface that passes the filter but has no unicast address is left out.
    /// </summary>
    public IEnumerable<NetworkInterfaceWithAddresses> LocalMulticastInterfacesWithIpAddresses() {
      return NetworkInterface.GetAllNetworkInterfaces()
        .Where(this.interfaceFilter)
        .Select(nic => new NetworkInterfaceWithAddresses(nic, nic.GetIPProperties().UnicastAddresses.ToList()))
        .Where(nic => nic.Addresses.Any())
        .ToList();
    }
  }
}
