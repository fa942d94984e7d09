/*
 * Classifies a signaling message from its data part. An error object or the error type wins first.
 * After that, requests are told apart by method, and events and responses are told apart by type.
 */
using Newtonsoft.Json;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive
{
    /// <summary>
    /// Tells what a signaling message carries: an SDP offer or ICE candidate request of the
    /// camera, an event, an error, or the answer to a message this side sent.
    /// </summary>
    internal class SignalingTypeParserService : ISignalingTypeParserService
    {
        public SignalingMessageType ParseType(string messageString, WebRtcLog webRtcLog)
        {
            // A message without data cannot be classified and is reported as Unknown.
            var data = JsonConvert.DeserializeObject<SignalingType>(messageString).Data;
            if (data == null)
            {
                webRtcLog.Debug("Signaling message without data");
                return SignalingMessageType.Unknown;
            }

            // Checked before the type, so a message carrying an error object counts as an error
            // whatever its type says.
            if (data.Error != null || data.Type == SignalDataType.Error)
            {
                return SignalingMessageType.Error;
            }

            switch (data.Type)
            {
                // Only setSdpOffer and addIceCandidate requests are handled; other request
                // methods, such as initSession, fall to the default case.
                case SignalDataType.Request when data.Method == SignalDataMethod.SetSdpOffer:
                    return SignalingMessageType.SdpOffer;
                case SignalDataType.Request when data.Method == SignalDataMethod.AddIceCandidate:
                    return SignalingMessageType.AddIceCandidate;
                case SignalDataType.Event:
                    return SignalingMessageType.Event;
                case SignalDataType.Response:
                    // Any response counts as the answer to a message this side sent.
                    return SignalingMessageType.AcknowledgeSentMessages;
                default:
                    webRtcLog.Debug($"Unknown signaling message {data.Type} {data.Method}");
                    return SignalingMessageType.Unknown;
            }
        }
    }
}
