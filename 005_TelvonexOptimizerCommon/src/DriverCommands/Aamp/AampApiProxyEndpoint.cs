using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Telvonex.OptimizerCommon.DriverCommands.Aamp
{
    /// <summary>
    /// Endpoints of the audio manager that the driver proxies.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AampApiProxyEndpoint
    {
        [EnumMember(Value = "api/v1/reservation")]
        Reservation,

        [EnumMember(Value = "api/v1/audio-clip")]
        AudioClip
    }
}
