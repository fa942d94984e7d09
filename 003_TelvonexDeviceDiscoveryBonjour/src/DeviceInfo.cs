namespace Telvonex.DeviceDiscovery.Bonjour {
  using System.Net;

  /// <summary>
  /// Information about a discovered device, as the cache holds it after the latest announcement.
  /// </summary>
  public class DeviceInfo {
    internal DeviceInfo(DiscoveryDevice device) {
      this.VapixApi = device.VapixApiType;
      this.Id = device.Id;
      this.NiceName = device.NiceName;
      this.IpV4Address = device.Ipv4Address ?? device.Ipv4LinkLocalAddress;
      this.IpV6Address = device.Ipv6Address ?? device.Ipv6LinkLocalAddress;
      this.HttpPort = device.HttpPort;
      this.HttpsPort = device.HttpsPort;
      this.SerialNumber = device.SerialNumber;
      this.MacAddress = device.MacAddress;
      this.IpV4NetworkInterfaceAddress = device.IpV4networkInterfaceAddress;
      this.IpV6NetworkInterfaceAddress = device.IpV6networkInterfaceAddress;
    }

    public VapixApiType VapixApi { get; }

    public string Id { get; }

    public string NiceName { get; }

    /// <summary>
    /// The device's IPv4 address; a link-local one only when it announced no other.
    /// </summary>
    public IPAddress IpV4Address { get; }

    public IPAddress IpV6Address { get; }

    public int HttpPort { get; }

    public int HttpsPort { get; }

    public string SerialNumber { get; }

    public string MacAddress { get; }

    public IPAddress IpV4NetworkInterfaceAddress { get; }

    public IPAddress IpV6NetworkInterfaceAddress { get; }
  }
}
