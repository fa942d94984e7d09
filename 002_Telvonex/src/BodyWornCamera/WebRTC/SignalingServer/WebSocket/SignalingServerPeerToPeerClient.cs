/*
 * ConnectSessionAsync must run first: it opens a new socket, waits for the first connection state
 * and sends hello. Until then, and after Disconnect, Send throws. Incoming messages go through
 * WebSocket_OnMessageEvent, which sorts them by header. Signaling messages for this target go on
 * to HandleSignaling, where offers and candidates are acknowledged before their events are raised.
 * Every outgoing message is built by PeerToPeerMessageCreator, with Token added where the request
 * needs it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.CgiClient.Network;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.PeerToPeer;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.SignalingServerState;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.Events;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket
{
    /// <summary>
    /// The signaling of one WebRTC session with a camera (the target) through the signaling
    /// server's websocket: it asks for a live session, receives the session's ICE servers, the
    /// camera's SDP offer and ICE candidates (acknowledging each request), and sends the SDP
    /// answer and the local ICE candidates. The requests carry the configured credential's
    /// password as bearer token.
    /// </summary>
    public class SignalingServerPeerToPeerClient
    {
        /// <summary>
        /// The websocket path requests the data stream with the webrtc source.
        /// </summary>
        private const string SignalingPath = "/vapix/ws-data-stream?sources=webrtc";
        /// <summary>
        /// Limits only the ConnectAsync call; the later wait for the first state report has no
        /// limit here.
        /// </summary>
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(30);

        private readonly WebRTCConnectionInfo connectionInfo;
        /// <summary>
        /// Signaling messages that name another target are ignored.
        /// </summary>
        private readonly string targetId;
        private readonly WebRtcLog webRtcLog;
        private readonly PeerToPeerMessageCreator messageCreator;
        private readonly IResponseHeaderParserService responseHeaderParser = new ResponseHeaderParserService();
        private readonly ISignalingTypeParserService signalingTypeParser = new SignalingTypeParserService();
        /// <summary>
        /// Null before ConnectSessionAsync and after Disconnect; Send checks this.
        /// </summary>
        private WebSocketClient webSocket;

        /// <summary>
        /// The constructor's sessionId goes only to the message creator; InitSession takes its own
        /// session id.
        /// </summary>
        public SignalingServerPeerToPeerClient(WebRTCConnectionInfo connectionInfo, string targetId, string sessionId, WebRtcLog webRtcLog)
        {
            this.connectionInfo = connectionInfo;
            this.targetId = targetId;
            this.webRtcLog = webRtcLog;
            messageCreator = new PeerToPeerMessageCreator(targetId, sessionId, webRtcLog);
        }

        public event InitSessionEventHandler OnInitSession;

        public event ErrorEventHandler OnError;

        public event SdpOfferEventHandler OnSdpOffer;

        public event IceCandidateEventHandler OnIceCandidate;

        /// <summary>
        /// An empty string when no credential is configured.
        /// </summary>
        private string Token => connectionInfo.NetworkCredential?.Password ?? string.Empty;

        /// <summary>
        /// Opens the websocket and greets the server; throws when the socket does not open.
        /// </summary>
        public async Task ConnectSessionAsync()
        {
            // Completed by the first state report; TrySetResult ignores later ones.
            var state = new TaskCompletionSource<SignalingServerConnectionInfo>();
            webSocket = new WebSocketClient(connectionInfo, webRtcLog);
            // Subscribed before ConnectAsync, so a state raised during connecting is not missed.
            webSocket.OnSignalingServerState += (sender, e) => state.TrySetResult(e.SignalingServerConnectionInfo);
            webSocket.OnMessageEvent += WebSocket_OnMessageEvent;
            using (var cts = new CancellationTokenSource(ConnectTimeout))
            {
                await webSocket.ConnectAsync(SignalingPath, cts.Token);
            }

            // Waits for the first reported state, which may have been raised already during
            // ConnectAsync.
            var result = await state.Task;
            if (result.Status != SignalingServerStatus.Connected)
            {
                // Any status but Connected fails. The message uses the connection info's ToString,
                // which adds the certificate info when it is present.
                throw new ConnectionException($"Signaling server connection failed: {result}");
            }

            // Hello is sent only once the socket reports Connected.
            Send(messageCreator.CreateHelloMessage());
        }

        /// <summary>
        /// The server's answer comes back as an InitSession message and is raised as OnInitSession.
        /// </summary>
        public void InitSession(string sessionId)
        {
            Send(messageCreator.CreateInitSession(Token, sessionId));
        }

        public void SendSdpAnswer(string sdpAnswer)
        {
            Send(messageCreator.CreateSdpAnswer(Token, sdpAnswer));
        }

        public void SendIceCandidate(string candidate, string sdpMid, int sdpMLineIndex, string usernameFragment)
        {
            Send(messageCreator.CreateIceCandidate(Token, candidate, sdpMid, sdpMLineIndex, usernameFragment));
        }

        public void Disconnect()
        {
            // Cleared before disposing, so any Send afterwards throws instead of using the
            // disposed socket.
            var socket = webSocket;
            webSocket = null;
            if (socket != null)
            {
                // Unsubscribed so that no more messages are handled after disconnecting.
                socket.OnMessageEvent -= WebSocket_OnMessageEvent;
                socket.Dispose();
            }
        }

        private void Send(string message)
        {
            var socket = webSocket ?? throw new InvalidOperationException("The signaling websocket is not connected.");
            socket.SendMessage(message);
        }

        private void WebSocket_OnMessageEvent(object sender, SocketMessageEventArgs e)
        {
            try
            {
                // The header parser gives the message kind and, through the out parameter, the
                // target the message is about.
                switch (responseHeaderParser.Parse(e.Message, out string messageTargetId, webRtcLog))
                {
                    case MessageType.InitSession:
                        // The server lists can be null here; InitSessionEventArgs replaces them
                        // with empty lists.
                        var initSession = JsonConvert.DeserializeObject<InitSessionResponse>(e.Message);
                        OnInitSession?.Invoke(this, new InitSessionEventArgs(initSession.TurnServers, initSession.StunServers));
                        break;

                    case MessageType.Error:
                        var error = JsonConvert.DeserializeObject<ErrorMessage>(e.Message);
                        OnError?.Invoke(this, new ErrorEventArgs(error.Type, error.Code, error.Reason));
                        break;

                    case MessageType.Signaling:
                        // Messages without a target id are handled too, as well as those for this
                        // target.
                        if (string.IsNullOrEmpty(messageTargetId) || messageTargetId == targetId)
                        {
                            HandleSignaling(e.Message);
                        }

                        break;

                    case MessageType.Hello:
                        webRtcLog.Debug("Signaling server hello");
                        break;

                    default:
                        webRtcLog.Debug("Unhandled signaling message " + e.Message);
                        break;
                }
            }
            catch (JsonException ex)
            {
                webRtcLog.Debug($"Failed to parse signaling message {ex.Message}: {e.Message}");
            }
        }

        private void HandleSignaling(string message)
        {
            switch (signalingTypeParser.ParseType(message, webRtcLog))
            {
                case SignalingMessageType.SdpOffer:
                    // The acknowledgement is sent before the event, so it goes out even when a
                    // handler throws.
                    var offer = JsonConvert.DeserializeObject<SignalingHead<SignalingRequestData<SdpOfferParams>>>(message);
                    Acknowledge(offer.CorrelationId, offer.Data);
                    OnSdpOffer?.Invoke(this, new SdpOfferEventArgs(offer.Data.Params.Sdp));
                    break;

                case SignalingMessageType.AddIceCandidate:
                    var candidate = JsonConvert.DeserializeObject<SignalingHead<SignalingRequestData<AddIceCandidateParams>>>(message);
                    Acknowledge(candidate.CorrelationId, candidate.Data);
                    var parameters = candidate.Data.Params;
                    OnIceCandidate?.Invoke(this, new IceCandidateEventArgs(parameters.Candidate, parameters.SdpMid, parameters.SdpMLineIndex, parameters.UsernameFragment));
                    break;

                case SignalingMessageType.Error:
                    // A message of error type without an error object gives a null code and
                    // reason.
                    var signalingError = JsonConvert.DeserializeObject<SignalingType>(message).Data.Error;
                    OnError?.Invoke(this, new ErrorEventArgs("signaling", signalingError?.Code, signalingError?.Message));
                    break;

                default:
                    webRtcLog.Debug("Signaling message " + message);
                    break;
            }
        }

        /// <summary>
        /// The acknowledgement repeats the request's correlation id, context and method, so the
        /// server can match it to the request.
        /// </summary>
        private void Acknowledge<T>(string correlationId, SignalingRequestData<T> request)
        {
            Send(messageCreator.CreateSignalAcknowledgeResponse(Token, correlationId, request.Context, request.Method));
        }
    }
}
