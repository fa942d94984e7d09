namespace Telvonex.DeviceDiscovery.Bonjour.Discovery.MDNS.Parser {
  using System;
  using System.Linq;
  using Makaretu.Dns;

  /// <summary>
  /// Reads an mDNS response: the SRV record names the instance, its host and port; the TXT record of
  /// the same instance and the A/AAAA records of the host complete it.
  /// </summary>
  internal class BonjourParser : IBonjourParser {
    /// <returns>The announced instance, or null when the packet is no response with an SRV record
    /// (queries, other records, malformed data).</returns>
    public DeviceData Parse(byte[] data) {
      var message = new Message();
      try {
        message.Read(data, 0, data.Length);
      }
      catch (Exception) {
        return null;
      }

      var records = message.Answers.Concat(message.AuthorityRecords).Concat(message.AdditionalRecords).ToList();
      var service = records.OfType<SRVRecord>().FirstOrDefault();
      if (!message.IsResponse || service == null) {
        return null;
      }

      var deviceData = new DeviceData {
        InstanceName = service.Name.Labels[0],
        ServiceType = string.Join(".", service.Name.Labels.Skip(1)),
        HostName = service.Target.ToString(),
        Port = service.Port,
        TimeToLive = service.TTL,
      };
      deviceData.Addresses.AddRange(records.OfType<AddressRecord>().Where(r => r.Name.Equals(service.Target)).Select(r => r.Address));
      foreach (var text in records.OfType<TXTRecord>().Where(r => r.Name.Equals(service.Name)).SelectMany(r => r.Strings)) {
        var separator = text.IndexOf('=');
        if (separator > 0) {
          deviceData.Properties[text.Substring(0, separator)] = text.Substring(separator + 1);
        }
      }
      return deviceData;
    }
  }
}
