namespace Telvonex.DeviceDiscovery.Bonjour.Protocol {
  using System;
  using System.Net;
  using System.Threading;
  using System.Threading.Tasks;

  internal interface IDiscoveryProtocol {
    /// <summary>
    /// Raised when device information has been discovered.
    /// </summary>
    event EventHandler<DiscoveredDeviceEventArgs> DeviceDiscovered;

    /// <summary>
    /// Send a query to multicast group asking devices to announce themselves.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    Task RequestAnnouncementAsync(CancellationToken ct);

    bool Start(CancellationToken ct);

    void Stop();

    IPAddress GetNetworkIPAddress();
  }
}
