using System.Net;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.CgiClient.Network
{
    /// <summary>
    /// The signaling server as a device the CGI client sends requests to.
    /// </summary>
    public class SignalingServerDevice
    {
        public SignalingServerDevice(string address, int port, NetworkCredential credential)
        {
            Address = address;
            Port = port;
            Credential = credential;
        }

        public string Address { get; }

        public int Port { get; }

        public NetworkCredential Credential { get; }
    }
}
