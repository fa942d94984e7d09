namespace Telvonex.DeviceDiscovery.Bonjour {
  using System.Net;

  /// <summary>
  /// A device as one announcement on one network interface describes it. Values the announcement
  /// lacks are empty (null addresses, port 0, empty strings) and are filled from earlier announcements
  /// by the cache.
  /// </summary>
  internal class DiscoveryDevice {
    public VapixApiType VapixApiType { get; set; }

    public string Id { get; set; } = string.Empty;

    public string NiceName { get; set; } = string.Empty;

    public string MacAddress { get; set; } = string.Empty;

    /// <summary>
    /// Address of the local network interface the announcement arrived on.
    /// </summary>
    public IPAddress IpV4networkInterfaceAddress { get; set; }

    public IPAddress IpV6networkInterfaceAddress { get; set; }

    public IPAddress Ipv4Address { get; set; }

    public IPAddress Ipv4LinkLocalAddress { get; set; }

    public IPAddress Ipv6Address { get; set; }

    public IPAddress Ipv6LinkLocalAddress { get; set; }

    public string DomainName { get; set; } = string.Empty;

    public int HttpPort { get; set; }

    public int HttpsPort { get; set; }

    public string SerialNumber { get; set; } = string.Empty;
  }
}
