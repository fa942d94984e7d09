/*
 * Carries one ICE candidate the camera sent. The client reads the candidate line, media id, m-line
 * index and username fragment from the params of an addIceCandidate request.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.PeerToPeer
{
    public class IceCandidateEventArgs : EventArgs
    {
        public IceCandidateEventArgs(string candidate, string sdpMid, int sdpMLineIndex, string usernameFragment)
        {
            Candidate = candidate;
            SdpMid = sdpMid;
            SdpMLineIndex = sdpMLineIndex;
            UsernameFragment = usernameFragment;
        }

        public string Candidate { get; }

        public string SdpMid { get; }

        public int SdpMLineIndex { get; }

        public string UsernameFragment { get; }
    }
}
