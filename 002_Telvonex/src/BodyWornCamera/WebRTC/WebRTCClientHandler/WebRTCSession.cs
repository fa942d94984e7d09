/*
 * Connects one peer connection to the signaling channel for a streaming session. The constructor
 * subscribes to signaling offers and ICE candidates, creates a WebRTCClient, relays its
 * state-change and close-feed events, and builds the peer connection at once. An incoming offer is
 * parsed, answered by the client, extended with RTX and NACK handling and sent back. Remote
 * candidates go to the peer and local ones go out through signaling. CloseSession detaches all
 * five handlers, stops the buffers, closes and disposes the peer, and drops the client.
 */
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive;
using SIPSorcery.Net;
using System.Collections.Generic;
using System;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.PeerToPeer;
using Telvonex.BodyWornCamera.WebRTC.Stats;

namespace Telvonex.BodyWornCamera.WebRTC.WebRTCClientHandler
{
    internal class WebRTCSession
    {
        private readonly WebRtcLog webRtcLog;
        private readonly SessionStatistics statisticsLogger;
        private readonly RTCPeerConnection peerConnection;
        private readonly WebRTCSessionInfo webRTCSessionInfo;
        private WebRTCClient webRTCClient;
        private readonly SignalingServerPeerToPeerClient signalingServerWebSocket;

        public event Action<RTCPeerConnectionState> OnWebRTCClientStateChange;

        public event EventHandler OnCloseFeed;


        public WebRTCSession(WebRTCSessionInfo webRTCSessionInfo,
            SignalingServerPeerToPeerClient signalingServerWebSocket,
            List<TurnServers> turnServers,
            List<StunServers> stunServers,
            WebRtcLog webRtcLog,
            SessionStatistics statisticsLogger)
        {
            this.webRtcLog = webRtcLog;
            this.statisticsLogger = statisticsLogger;
            this.webRTCSessionInfo = webRTCSessionInfo;
            this.signalingServerWebSocket = signalingServerWebSocket;

            signalingServerWebSocket.OnSdpOffer += SignalingServerWebSocket_OnSdpOffer;
            signalingServerWebSocket.OnIceCandidate += SignalingServerWebSocket_OnIceCandidate;

            webRTCClient = new WebRTCClient(
                webRTCSessionInfo.VideoRTPMediaFrameBuffer,
                webRTCSessionInfo.AudioRTPMediaFrameBuffer,
                webRtcLog,
                statisticsLogger
                );
            // Client events are hooked before the peer is created, since the peer's handlers raise
            // them.
            webRTCClient.OnLocalIceCandidate += WebRTCClient_OnLocalIceCandidate;

            webRTCClient.OnWebRTCClientStateChange += WebRTCClient_OnWebRTCClientStateChange;

            webRTCClient.OnCloseFeed += WebRTCClient_OnCloseFeed;

            peerConnection = webRTCClient?.CreatePeerConnection(turnServers, stunServers);
            webRtcLog.Debug("peerConnection created " + peerConnection?.SessionID);
        }

        public void CloseSession()
        {
            // Handlers are detached before the client is nulled, so later signaling or client
            // events no longer reach this session.
            signalingServerWebSocket.OnSdpOffer -= SignalingServerWebSocket_OnSdpOffer;
            signalingServerWebSocket.OnIceCandidate -= SignalingServerWebSocket_OnIceCandidate;

            webRTCClient.OnLocalIceCandidate -= WebRTCClient_OnLocalIceCandidate;
            webRTCClient.OnWebRTCClientStateChange -= WebRTCClient_OnWebRTCClientStateChange;

            webRTCClient.OnCloseFeed -= WebRTCClient_OnCloseFeed;

            webRTCClient.Close();

            peerConnection?.close();
            peerConnection?.Dispose();

            webRTCClient = null;
        }

        private void WebRTCClient_OnCloseFeed(object sender, EventArgs e)
        {
            OnCloseFeed?.Invoke(sender, e);
        }

        private void WebRTCClient_OnLocalIceCandidate(object sender, LocalIceCandidateEventArgs e)
        {
            // The client sends the bare candidate text; the candidate: prefix is added here before
            // it goes to the signaling server.
            signalingServerWebSocket?.SendIceCandidate(
                "candidate:" + e.Candidate.ToString(),
                e.SdpMid,
                e.SdpMLineIndex,
                e.UsernameFragment);
        }

        private void SignalingServerWebSocket_OnIceCandidate(object sender, IceCandidateEventArgs e)
        {
            // Remote candidates from signaling go to this session's peer. The client treats a null
            // or blank one as end-of-candidates.
            webRTCClient.AddIceCandidate(peerConnection, e);
        }

        private void SignalingServerWebSocket_OnSdpOffer(object sender, SdpOfferEventArgs e)
        {
            webRtcLog.Debug("SDP Offer received");
            // The parsed offer is used twice. It adds RTX and NACK handling to the generated
            // answer, and it is stored on the client before the answer is sent, since video packet
            // handling reads it.
            var sdpInfo = SDPDataTool.ParseSdpOffer(e.SdpOffer);
            var data = SDPDataTool.AddRtxAndNackHandling(
                webRTCClient.GetSDPResponse(peerConnection, e.SdpOffer), sdpInfo);
            webRtcLog.Debug("Send SDP response");
            webRTCClient.SetDSPData(sdpInfo);
            signalingServerWebSocket.SendSdpAnswer(data);
        }

        private void WebRTCClient_OnWebRTCClientStateChange(RTCPeerConnectionState state)
        {
            webRtcLog.Debug($"WebRTC session connection state change to {state}.");
            OnWebRTCClientStateChange?.Invoke(state);
        }
    }
}
