/*
 * Kinds of peer-to-peer message header, and a parser that returns the kind, gives the target id
 * through an out parameter and logs through WebRtcLog.
 */
namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive
{
    internal enum MessageType
    {
        InitSession,

        Signaling,

        Error,

        Hello,

        Unknown
    }

    internal interface IResponseHeaderParserService
    {
        MessageType Parse(string messageString, out string targetId, WebRtcLog webRtcLog);
    }
}
