namespace Telvonex.DeviceDiscovery.Bonjour.Discovery.MDNS {

  /// <summary>
  /// DNS RECORD TYPES according to http://www.ietf.org/rfc/rfc1035.txt
  /// </summary>
  internal enum RecordType : ushort {
    /// <summary>
    /// Unknown entry.
    /// </summary>
    Unknown = 00,

    /// <summary>
    /// a host address
    /// </summary>
    A       = 01,

    /// <summary>
    /// a domain name pointer
    /// </summary>
    PTR     = 12,

    /// <summary>
    /// Text strings
    /// </summary>
    TXT     = 16,

    /// <summary>
    /// IPV6 address
    /// </summary>
    AAAA    = 28,

    /// <summary>
    /// Service type
    /// </summary>
    SRV     = 33
  }
}
