/*
 * Event methods read from JSON by their EnumMember strings. DefaultableStringEnumConverter is
 * given Unknown as its default for strings not listed here.
 */
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive
{
    [Newtonsoft.Json.JsonConverter(typeof(DefaultableStringEnumConverter<EventMethod>), EventMethod.Unknown)]
    internal enum EventMethod
    {
        [EnumMember(Value = "events:configure")]
        Configure,

        [EnumMember(Value = "events:notify")]
        Notify,

        [EnumMember(Value = "Unknown")]
        Unknown
    }
}
