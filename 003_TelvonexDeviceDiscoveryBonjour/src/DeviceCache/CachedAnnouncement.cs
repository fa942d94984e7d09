namespace Telvonex.DeviceDiscovery.Bonjour.DeviceCache {
  /// <summary>
  /// One device's announcement as cached. A device keeps one announcement per network interface it was
  /// heard on, so two announcements are equal when they arrived on the same interface.
  /// </summary>
  internal class CachedAnnouncement {
    public CachedAnnouncement(DiscoveryDevice device) {
      this.Device = device;
    }

    public DiscoveryDevice Device { get; }

    public override bool Equals(object obj) {
      var other = obj as CachedAnnouncement;
      return other != null
        && Equals(this.Device?.IpV4networkInterfaceAddress, other.Device?.IpV4networkInterfaceAddress)
        && Equals(this.Device?.IpV6networkInterfaceAddress, other.Device?.IpV6networkInterfaceAddress);
    }

    public override int GetHashCode() {
      return (this.Device?.IpV4networkInterfaceAddress?.GetHashCode() ?? 0) ^ (this.Device?.IpV6networkInterfaceAddress?.GetHashCode() ?? 0);
    }
  }
}
