namespace Telvonex.DeviceDiscovery.Bonjour.DeviceCache {
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Cache discovered devices.
  /// </summary>
  internal class DiscoveredDeviceCache : IDiscoveredDeviceCache {
    private readonly object syncRoot = new object();

    /// <summary>
    /// Contains cached devices.
    /// </summary>
    Dictionary<DiscoveryId, CachedDevice> cachedDevices = new Dictionary<DiscoveryId, CachedDevice>();

    public DiscoveredDeviceCache() {
    }

    /// <summary>
    /// Add or update a discovered device to cache.
    /// </summary>
    /// <param name="discoveryId"><see cref="DiscoveryId"/> for the cached device</param>
    /// <param name="device"><see cref="DiscoveryDevice"/> containing the device data.</param>
    /// <param name="isNew">Whether the device is considered new to the cache.</param>
    /// <returns><paramref name="true"/> if the cached device were updated, <paramref name="false"/> otherwise.</returns>
    public bool AddOrUpdate(DiscoveryId discoveryId, DiscoveryDevice device, out bool isNew) {
      lock (syncRoot) {
        isNew = false;

        var isUpdated = false;
        CachedDevice cachedDeviceInfo;
        var newCachedAnnouncement = new CachedAnnouncement(device);

        if (TryGetValue(discoveryId, out cachedDeviceInfo)) {
          isUpdated = cachedDeviceInfo.AddOrUpdate(newCachedAnnouncement);
        }
        else {
          // Cache new device.
          isUpdated = true;
          isNew = true;
          cachedDeviceInfo = new CachedDevice(discoveryId);
          cachedDeviceInfo.AddOrUpdate(newCachedAnnouncement);
          this.cachedDevices.Add(discoveryId, cachedDeviceInfo);
        }

        return isUpdated;
      }
    }

    public void Remove(DiscoveryId discoveryId, DiscoveryDevice device) {
      lock (syncRoot) {
        cachedDevices.Remove(discoveryId);
      }
    }

    public IList<CachedDevice> GetDevices() {
      lock (syncRoot) {
        // This LINQ query clones the cached devices (without cached announcements) so none of the CachedDevices can
        // be linked in the result set either.
        return cachedDevices
          .Values
          .Select(device => new { device, cachedDevice = device.GetCachedDevices() })
          .Where(a => a.device.NumberOfCachedAnnouncements > 0)
          .Select(a => a.cachedDevice)
          .ToList();
      }
    }

    private bool TryGetValue(DiscoveryId query, out CachedDevice cachedDevice) {
      foreach (var pair in this.cachedDevices) {
        if (query.Equals(pair.Key)) {
          cachedDevice = pair.Value;
          return true;
        }
      }

      cachedDevice = null;
      return false;
    }
  }
}
