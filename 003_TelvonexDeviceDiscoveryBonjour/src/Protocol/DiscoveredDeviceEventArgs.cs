namespace Telvonex.DeviceDiscovery.Bonjour.Protocol {
  using System;

  internal class DiscoveredDeviceEventArgs : EventArgs {
    public DiscoveredDeviceEventArgs(DiscoveryDevice device, TimeSpan timeToLive) {
      this.Device = device;
      this.TimeToLive = timeToLive;
    }

    public DiscoveryDevice Device { get; }

    /// <summary>
    /// How long the announcement holds; zero when the device says goodbye (its records expire).
    /// </summary>
    public TimeSpan TimeToLive { get; }
  }
}
