/*
 * Carries the TURN and STUN servers the signaling server sent in its initSession answer.
 */
using System;
using System.Collections.Generic;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.PeerToPeer
{
    public class InitSessionEventArgs : EventArgs
    {
        public InitSessionEventArgs(List<TurnServers> turnServers, List<StunServers> stunServers)
        {
            // A missing list becomes an empty one, so handlers can iterate without a null check.
            TurnServers = turnServers ?? new List<TurnServers>();
            StunServers = stunServers ?? new List<StunServers>();
        }

        public List<TurnServers> TurnServers { get; }

        public List<StunServers> StunServers { get; }
    }
}
