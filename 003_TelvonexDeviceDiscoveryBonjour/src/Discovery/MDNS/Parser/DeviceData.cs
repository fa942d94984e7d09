namespace Telvonex.DeviceDiscovery.Bonjour.Discovery.MDNS.Parser {
  using System;
  using System.Collections.Generic;
  using System.Net;

  /// <summary>
  /// What one Bonjour announcement says about a service instance: its name, service type, host, port,
  /// addresses and TXT properties.
  /// </summary>
  internal class DeviceData {
    /// <summary>
    /// The instance's own label, e.g. "Camera 7" of "Camera 7._http._tcp.local".
    /// </summary>
    public string InstanceName { get; set; }

    /// <summary>
    /// e.g. "_http._tcp.local".
    /// </summary>
    public string ServiceType { get; set; }

    public string HostName { get; set; }

    public int Port { get; set; }

    public List<IPAddress> Addresses { get; } = new List<IPAddress>();

    /// <summary>
    /// TXT key=value strings; keys compared without regard to case.
    /// </summary>
    public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public TimeSpan TimeToLive { get; set; }
  }
}
