namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.PeerToPeer
{
    /// <summary>
    /// Fired when error message is received.
    /// </summary>
    public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
}
