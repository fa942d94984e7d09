/*
 * Declares one operation that turns a raw byte array into DeviceData.
 */
namespace Telvonex.DeviceDiscovery.Bonjour.Discovery.MDNS.Parser {
  internal interface IBonjourParser {

    DeviceData Parse(byte[] data);
  }
}
