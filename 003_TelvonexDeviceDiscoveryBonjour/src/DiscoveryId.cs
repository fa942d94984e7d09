namespace Telvonex.DeviceDiscovery.Bonjour {
  using System;

  /// <summary>
  /// Identifies a discovered device in the cache: its MAC address when it announces one, else its host
  /// name. Compared without regard to case.
  /// </summary>
  internal class DiscoveryId : IEquatable<DiscoveryId> {
    public DiscoveryId(string id) {
      this.Id = id ?? string.Empty;
    }

    public string Id { get; }

    public bool Equals(DiscoveryId other) {
      return other != null && string.Equals(this.Id, other.Id, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object obj) {
      return Equals(obj as DiscoveryId);
    }

    public override int GetHashCode() {
      return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Id);
    }

    public override string ToString() {
      return this.Id;
    }
  }
}
