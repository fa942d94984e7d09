namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.PeerToPeer
{
    /// <summary>
    /// Event when Ice candidate from the remote peer is available.
    /// </summary>
    public delegate void IceCandidateEventHandler(object sender, IceCandidateEventArgs e);
}
