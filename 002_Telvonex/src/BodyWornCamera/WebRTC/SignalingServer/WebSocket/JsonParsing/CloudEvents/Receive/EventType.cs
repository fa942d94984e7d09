/*
 * Cloud event types, matched to the type strings in JSON through their EnumMember values.
 * DefaultableStringEnumConverter is given Unknown as the default, to use for strings that appear
 * nowhere in this list.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive
{
    [Newtonsoft.Json.JsonConverter(typeof(DefaultableStringEnumConverter<EventType>), EventType.Unknown)]
    public enum EventType
    {
        /// <summary>
        /// Unknown has no EnumMember value, so its text is its member name; as the first member it
        /// is also the enum's zero value.
        /// </summary>
        [DefaultValue(EventType.Unknown)]
        Unknown,

        [EnumMember(Value = "com.telvonex.webrtc.peer.connected")]
        Connected,

        [EnumMember(Value = "com.telvonex.webrtc.peer.disconnected")]
        Disconnected,

        [EnumMember(Value = "com.telvonex.bodyworn.stream.resumed")]
        Resumed,

        [EnumMember(Value = "com.telvonex.bodyworn.stream.started")]
        StreamStarted,

        [EnumMember(Value = "com.telvonex.bodyworn.stream.stopped")]
        StreamStopped,

        /// <summary>
        /// The only value here that is a bare word rather than a dotted name.
        /// </summary>
        [EnumMember(Value = "error")]
        Error,

        [EnumMember(Value = "com.telvonex.bodyworn.positioning")]
        Positioning,
    }
}
