namespace Telvonex.DeviceDiscovery.Bonjour {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using Telvonex.DeviceDiscovery.Bonjour.DeviceCache;
  using Telvonex.DeviceDiscovery.Bonjour.Protocol;
  using Telvonex.DeviceDiscovery.Bonjour.Utils;

  /// <summary>
  /// Discovers devices with Bonjour (mDNS) on the local network interfaces. Announcements go into a
  /// cache; new or changed device information is raised on <see cref="OnDeviceInfo"/>, and a device
  /// that says goodbye leaves the cache.
  /// </summary>
  public class DiscoverDevices : IDiscoverDevices {
    /// <summary>
    /// How often the devices are asked to announce themselves while discovery runs.
    /// </summary>
    private static readonly TimeSpan AnnouncementRequestInterval = TimeSpan.FromSeconds(5);

    private readonly IIPAddressHelper ipAddressHelper;
    private readonly IDiscoveryProtocolProvider protocolProvider;
    private readonly IDiscoveredDeviceCache deviceCache = new DiscoveredDeviceCache();

    public DiscoverDevices()
      : this(new IPAddressHelper(), new DiscoveryProtocolProvider()) {
    }

    internal DiscoverDevices(IIPAddressHelper ipAddressHelper, IDiscoveryProtocolProvider protocolProvider) {
      this.ipAddressHelper = ipAddressHelper;
      this.protocolProvider = protocolProvider;
    }

    public event EventHandler<DeviceInfoEventArgs> OnDeviceInfo;

    /// <summary>
    /// Runs until <paramref name="ct"/> is cancelled.
    /// </summary>
    public Task GetDevicesAsync(CancellationToken ct) {
      return DiscoverAsync(this.ipAddressHelper.LocalMulticastInterfacesWithIpAddresses(), ct);
    }

    /// <summary>
    /// Forgets the device and asks the interface it was found on to announce again, until the device
    /// is reported anew or <paramref name="ct"/> is cancelled.
    /// </summary>
    public async Task RefreshDeviceAsync(DeviceInfo device, CancellationToken ct) {
      this.deviceCache.Remove(new DiscoveryId(device.Id), null);

      var networkInterfaces = this.ipAddressHelper.LocalMulticastInterfacesWithIpAddresses()
        .Where(nic => nic.Addresses.Any(a => a.Address.Equals(device.IpV4NetworkInterfaceAddress) || a.Address.Equals(device.IpV6NetworkInterfaceAddress)));
      using (var refreshed = CancellationTokenSource.CreateLinkedTokenSource(ct)) {
        EventHandler<DeviceInfoEventArgs> onDeviceInfo = (sender, e) => {
          if (e.Device.Id == device.Id) {
            refreshed.Cancel();
          }
        };
        OnDeviceInfo += onDeviceInfo;
        try {
          await DiscoverAsync(networkInterfaces, refreshed.Token);
        }
        finally {
          OnDeviceInfo -= onDeviceInfo;
        }
      }
    }

    private async Task DiscoverAsync(IEnumerable<NetworkInterfaceWithAddresses> networkInterfaces, CancellationToken ct) {
      var protocols = this.protocolProvider.Provide(networkInterfaces)
        .Where(protocol => protocol.Start(ct))
        .ToList();
      foreach (var protocol in protocols) {
        protocol.DeviceDiscovered += Protocol_DeviceDiscovered;
      }

      try {
        while (!ct.IsCancellationRequested) {
          await Task.WhenAll(protocols.Select(protocol => protocol.RequestAnnouncementAsync(ct)));
          await Task.Delay(AnnouncementRequestInterval, ct);
        }
      }
      catch (OperationCanceledException) when (ct.IsCancellationRequested) {
        // Discovery ends when the caller cancels.
      }
      catch (ObjectDisposedException) when (ct.IsCancellationRequested) {
        // A protocol closed by the cancellation while it sent.
      }
      finally {
        foreach (var protocol in protocols) {
          protocol.DeviceDiscovered -= Protocol_DeviceDiscovered;
          protocol.Stop();
        }
      }
    }

    private void Protocol_DeviceDiscovered(object sender, DiscoveredDeviceEventArgs e) {
      var discoveryId = new DiscoveryId(e.Device.Id);
      if (e.TimeToLive == TimeSpan.Zero) {
        this.deviceCache.Remove(discoveryId, e.Device);
        return;
      }

      if (this.deviceCache.AddOrUpdate(discoveryId, e.Device, out _)) {
        OnDeviceInfo?.Invoke(this, new DeviceInfoEventArgs(new DeviceInfo(e.Device)));
      }
    }
  }
}
