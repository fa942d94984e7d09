/*
 * Wire names of the signaling data type, mapped through their EnumMember values. The converter
 * attribute is given Unknown as its default member.
 */
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling
{
    [Newtonsoft.Json.JsonConverter(typeof(DefaultableStringEnumConverter<SignalDataType>), SignalDataType.Unknown)]
    internal enum SignalDataType
    {
        [EnumMember(Value = "Unknown")]
        Unknown,

        [EnumMember(Value = "request")]
        Request,

        [EnumMember(Value = "response")]
        Response,

        [EnumMember(Value = "event")]
        Event,

        [EnumMember(Value = "error")]
        Error,
    }
}
