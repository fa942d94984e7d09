/*
 * Carries the camera's SDP offer text from a setSdpOffer request.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.PeerToPeer
{
    public class SdpOfferEventArgs : EventArgs
    {
        public SdpOfferEventArgs(string sdpOffer)
        {
            SdpOffer = sdpOffer;
        }

        public string SdpOffer { get; }
    }
}
