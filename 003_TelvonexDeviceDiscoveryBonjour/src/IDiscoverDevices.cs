namespace Telvonex.DeviceDiscovery.Bonjour {
  using System;
  using System.Threading;
  using System.Threading.Tasks;

  /// <summary>
  /// Interface for discovering devices
  /// </summary>
  public interface IDiscoverDevices {
    /// <summary>
    /// Event for receiving device info
    /// </summary>
    event EventHandler<DeviceInfoEventArgs> OnDeviceInfo;

    /// <summary>
    /// Asynchronously gather devices
    /// </summary>
    /// <param name="ct">Cancellation token</param>
    Task GetDevicesAsync(CancellationToken ct);

    /// <summary>
    /// Asynchronously refresh device info
    /// 
    /// Any device info being discovered during the refresh process, will be made available on 
    /// the <see cref="OnDeviceInfo"/> EventHandler
    /// </summary>
    /// <param name="device">The device to discover updated info from.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Task.</returns>
    Task RefreshDeviceAsync(DeviceInfo device, CancellationToken ct);
  }
}
