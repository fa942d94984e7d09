/*
 * Defines four API modes whose implicit values run from zero to three.
 */
namespace Telvonex.DeviceDiscovery.Bonjour {

  internal enum ApiMode {
    Vapix,
    Onvif,
    MediaUriDevice,
    VirtualDevice,
  }
}
