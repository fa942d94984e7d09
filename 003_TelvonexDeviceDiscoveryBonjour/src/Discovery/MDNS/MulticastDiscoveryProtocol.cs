/*
 * Runs mDNS discovery on one IPv4 interface. Start binds a UDP socket to port 5353, joins the
 * multicast group through that interface's address and starts a background receive loop.
 * RequestAnnouncementAsync sends a PTR query for both service types, and each reply from a sender
 * on the interface's subnet is parsed and raised as DeviceDiscovered with its TTL. Start must
 * succeed before RequestAnnouncementAsync, which uses the client that Start sets. Stop, or
 * cancelling the token passed to Start, closes the socket and ends the loop.
 */
namespace Telvonex.DeviceDiscovery.Bonjour.Discovery.MDNS {
  using System;
  using System.Linq;
  using System.Net;
  using System.Net.Sockets;
  using System.Threading;
  using System.Threading.Tasks;
  using Makaretu.Dns;
  using Telvonex.DeviceDiscovery.Bonjour.Discovery.MDNS.Parser;
  using Telvonex.DeviceDiscovery.Bonjour.Protocol;
  using Telvonex.DeviceDiscovery.Bonjour.Utils;

  /// <summary>
  /// mDNS (RFC 6762) on one network interface: queries go out to the multicast group on that interface
  /// only, and the responses of senders on its subnet are parsed into devices.
  /// </summary>
  internal class MulticastDiscoveryProtocol : IDiscoveryProtocol {
    /// <summary>
    /// The IPv4 mDNS group and port, where queries are sent and replies are heard.
    /// </summary>
    private static readonly IPAddress MulticastAddress = IPAddress.Parse("224.0.0.251");
    private const int MulticastPort = 5353;

    /// <summary>
    /// Devices announce their web interface; the HTTPS one gives the HTTPS port.
    /// </summary>
    internal static readonly string[] ServiceTypes = { "_http._tcp.local", "_https._tcp.local" };

    private readonly NetworkInterfaceWithAddresses networkInterface;
    private readonly IBonjourParser parser;
    private readonly IIPAddressHelper ipAddressHelper;
    private UdpClient client;

    public MulticastDiscoveryProtocol(NetworkInterfaceWithAddresses networkInterface, IBonjourParser parser, IIPAddressHelper ipAddressHelper) {
      this.networkInterface = networkInterface;
      this.parser = parser;
      this.ipAddressHelper = ipAddressHelper;
    }

    public event EventHandler<DiscoveredDeviceEventArgs> DeviceDiscovered;

    /// <summary>
    /// Returns false, so the caller leaves this protocol out, when the interface has no IPv4
    /// address or socket setup throws.
    /// </summary>
    public bool Start(CancellationToken ct) {
      var address = GetNetworkIPAddress();
      if (address == null) {
        return false;
      }

      try {
        var udpClient = new UdpClient(AddressFamily.InterNetwork);
        // ReuseAddress lets one instance per interface, and other mDNS software on the host, bind
        // port 5353 at the same time.
        udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, MulticastPort));
        // Joins the group on this interface only; the next line makes outgoing multicast leave
        // through it as well.
        udpClient.JoinMulticastGroup(MulticastAddress, address);
        udpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, address.GetAddressBytes());
        // The host also hears its own queries, but the parser returns null for them because they
        // are not responses.
        udpClient.MulticastLoopback = true;
        this.client = udpClient;
      }
      catch (SocketException) {
        return false;
      }

      // Kept in a local so the registration and the loop still close and read this client after
      // Stop sets the field to null.
      var receiving = this.client;
      ct.Register(() => receiving.Close());
      Task.Run(() => ReceiveAsync(receiving));
      return true;
    }

    public Task RequestAnnouncementAsync(CancellationToken ct) {
      var query = new Message();
      foreach (var serviceType in ServiceTypes) {
        query.Questions.Add(new Question { Name = serviceType, Type = DnsType.PTR });
      }
      var bytes = query.ToByteArray();
      return this.client.SendAsync(bytes, bytes.Length, new IPEndPoint(MulticastAddress, MulticastPort));
    }

    public void Stop() {
      this.client?.Close();
      this.client = null;
    }

    public IPAddress GetNetworkIPAddress() {
      return this.networkInterface.IpV4Address;
    }

    private async Task ReceiveAsync(UdpClient udpClient) {
      while (true) {
        UdpReceiveResult received;
        try {
          received = await udpClient.ReceiveAsync();
        }
        catch (Exception ex) when (ex is ObjectDisposedException || ex is SocketException) {
          return; // stopped
        }

        // The socket is bound to all addresses, so replies from other subnets also arrive; they
        // are ignored here.
        if (!this.networkInterface.IsOnSubnet(received.RemoteEndPoint.Address)) {
          continue;
        }
        var deviceData = this.parser.Parse(received.Buffer);
        // Accepts only the two service types that were queried, compared without regard to case.
        if (deviceData != null && ServiceTypes.Contains(deviceData.ServiceType, StringComparer.OrdinalIgnoreCase)) {
          DeviceDiscovered?.Invoke(this, new DiscoveredDeviceEventArgs(ToDevice(deviceData), deviceData.TimeToLive));
        }
      }
    }

    private DiscoveryDevice ToDevice(DeviceData deviceData) {
      deviceData.Properties.TryGetValue("macaddress", out var macAddress);
      deviceData.Properties.TryGetValue("serialnumber", out var serialNumber);
      // Drops the trailing dot of the fully qualified name; e.g. "cam.local." becomes "cam.local".
      var hostName = deviceData.HostName.TrimEnd('.');
      // Id is the MAC address when one is announced, else the host name; the serial number falls
      // back to the MAC address, then to an empty string.
      var device = new DiscoveryDevice {
        Id = string.IsNullOrEmpty(macAddress) ? hostName : macAddress,
        NiceName = deviceData.InstanceName,
        MacAddress = macAddress ?? string.Empty,
        SerialNumber = serialNumber ?? macAddress ?? string.Empty,
        DomainName = hostName,
        IpV4networkInterfaceAddress = GetNetworkIPAddress(),
      };
      // One announcement gives one port, and the other port stays 0.
      if (deviceData.ServiceType.StartsWith("_https.", StringComparison.OrdinalIgnoreCase)) {
        device.HttpsPort = deviceData.Port;
      }
      else {
        device.HttpPort = deviceData.Port;
      }
      // When several addresses of one kind are listed, the last one wins.
      foreach (var address in deviceData.Addresses) {
        var linkLocal = this.ipAddressHelper.IsLinkLocal(address);
        if (address.AddressFamily == AddressFamily.InterNetwork) {
          if (linkLocal) device.Ipv4LinkLocalAddress = address; else device.Ipv4Address = address;
        }
        else if (linkLocal) {
          device.Ipv6LinkLocalAddress = address;
        }
        else {
          device.Ipv6Address = address;
        }
      }
      return device;
    }
  }
}
