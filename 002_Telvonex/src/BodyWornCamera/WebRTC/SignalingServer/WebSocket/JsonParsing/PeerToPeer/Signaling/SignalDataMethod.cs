/*
 * Wire names of the signaling data method, mapped through their EnumMember values. The JSON
 * converter attribute is given Unknown as its default member.
 */
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling
{
    [Newtonsoft.Json.JsonConverter(typeof(DefaultableStringEnumConverter<SignalDataMethod>), SignalDataMethod.Unknown)]
    internal enum SignalDataMethod
    {
        [EnumMember(Value = "Unknown")]
        Unknown,

        [EnumMember(Value = "setSdpOffer")]
        SetSdpOffer,

        [EnumMember(Value = "setSdpAnswer")]
        SetSdpAnswer,

        [EnumMember(Value = "addIceCandidate")]
        AddIceCandidate,

        [EnumMember(Value = "initSession")]
        InitSession,
    }
}
