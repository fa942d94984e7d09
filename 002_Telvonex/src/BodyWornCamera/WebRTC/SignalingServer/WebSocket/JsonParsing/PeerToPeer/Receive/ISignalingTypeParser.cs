/*
 * Kinds of signaling message, from SDP offers and ICE candidates to acknowledgements, and a parser
 * that classifies a message string and logs through WebRtcLog.
 */
namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive
{
    internal enum SignalingMessageType
    {
        SdpOffer,

        AddIceCandidate,

        Event,

        Error,

        AcknowledgeSentMessages,

        Unknown
    }

    internal interface ISignalingTypeParserService
    {
        SignalingMessageType ParseType(string messageString, WebRtcLog webRtcLog);
    }
}
