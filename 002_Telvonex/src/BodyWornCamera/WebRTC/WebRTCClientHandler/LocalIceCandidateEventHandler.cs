namespace Telvonex.BodyWornCamera.WebRTC.WebRTCClientHandler
{
    /// <summary>
    /// Fired when the local peer has an ICE candidate for the remote peer.
    /// </summary>
    public delegate void LocalIceCandidateEventHandler(object sender, LocalIceCandidateEventArgs e);
}
