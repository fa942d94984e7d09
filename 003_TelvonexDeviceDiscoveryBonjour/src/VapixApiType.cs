namespace Telvonex.DeviceDiscovery.Bonjour {
  /// <summary>
  /// Type of available VAPIX API on the device.
  /// </summary>
  public enum VapixApiType {

    /// <summary>
    /// Unknown API type.
    /// </summary>
    Unknown       = 0,

    /// <summary>
    /// Device doesn't support VAPIX APIs.
    /// </summary>
    NoVapixAPI    = 1,

    /// <summary>
    /// Device is an NVR device.
    /// </summary>
    NvrUnit       = 2,

    /// <summary>
    /// Device responded to the param.cgi endpoint.
    /// </summary>
    ParamCgi      = 3,

    /// <summary>
    /// The device's HTTP API (param.cgi) responded: the name its callers use for <see cref="ParamCgi"/>.
    /// </summary>
    HttpApi       = ParamCgi,

    /// <summary>
    /// Device API discovery service has responded.
    /// </summary>
    ApiDiscovery  = 4,
  }
}
