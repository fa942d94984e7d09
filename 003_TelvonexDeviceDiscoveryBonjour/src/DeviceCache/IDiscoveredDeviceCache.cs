namespace Telvonex.DeviceDiscovery.Bonjour.DeviceCache {
  using System.Collections.Generic;

  /// <summary>
  /// Interface for caching discovered devices.
  /// </summary>
  internal interface IDiscoveredDeviceCache {
    /// <summary>
    /// Add or update a cached device
    /// </summary>
    /// <param name="discoveryId"><see cref="DiscoveryId"/> that identifies the device.</param>
    /// <param name="device">Discovered device to add.</param>
    /// <param name="isNew">Whether the device is considered new to the cache.</param>
    /// <returns>Returns true if the device information were updated (or added if new)</returns>
    bool AddOrUpdate(DiscoveryId discoveryId, DiscoveryDevice device, out bool isNew);

    /// <summary>
    /// Remove a cached device from the discovered device on a given network interface.
    /// </summary>
    /// <param name="discoveryId"><see cref="DiscoveryId"/> that identifies the device.</param>
    /// <param name="device">Discovered device to remove.</param>
    void Remove(DiscoveryId discoveryId, DiscoveryDevice device);

    /// <summary>
    /// Get the cached devices.
    /// </summary>
    /// <returns>List of cached devices.</returns>
    IList<CachedDevice> GetDevices();
  }
}
