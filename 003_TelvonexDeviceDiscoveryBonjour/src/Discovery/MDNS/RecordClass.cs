namespace Telvonex.DeviceDiscovery.Bonjour.Discovery.MDNS {
  /// <summary>
  /// DNS RECORD CLASSES according to http://www.ietf.org/rfc/rfc1035.txt
  /// </summary>
  internal enum RecordClass : ushort {
    IN = 1, // the Internet
    CS = 2, // the CSNET class (Obsolete - used only for examples in some obsolete RFCs)
    CH = 3, // the CHAOS class
    HS = 4  // Hesiod [Dyer 87]
  }
}
