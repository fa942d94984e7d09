/*
 * Carries one discovered device's information to OnDeviceInfo handlers.
 */
namespace Telvonex.DeviceDiscovery.Bonjour {
  using System;

  public class DeviceInfoEventArgs : EventArgs {
    public DeviceInfoEventArgs(DeviceInfo device) {
      this.Device = device;
    }

    public DeviceInfo Device { get; }
  }
}
