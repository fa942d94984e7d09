namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.PeerToPeer
{
    /// <summary>
    /// Event when init session data is received.
    /// </summary>
    public delegate void InitSessionEventHandler(object sender, InitSessionEventArgs e);
}
