using System;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.PeerToPeer
{
    /// <summary>
    /// An error message of the signaling server: its type (the failed request), code and reason.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string type, string code, string reason)
        {
            Type = type;
            Code = code;
            Reason = reason;
        }

        public string Type { get; }

        public string Code { get; }

        public string Reason { get; }
    }
}
