namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.PeerToPeer
{
    /// <summary>
    /// Event when SDP offer is available.
    /// </summary>
    public delegate void SdpOfferEventHandler(object sender, SdpOfferEventArgs e);
}
