/*
 * Peer-to-peer message types read from JSON by their EnumMember names. StringEnumConverter throws
 * on any string that is not listed, because this enum has no Unknown member.
 */
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive
{
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    internal enum Type
    {
        [EnumMember(Value = "initSession")]
        InitSession,

        [EnumMember(Value = "hello")]
        Hello,

        [EnumMember(Value = "signaling")]
        Signaling,

        [EnumMember(Value = "error")]
        Error,
    }
}
