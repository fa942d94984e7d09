using System;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.SignalingServerState
{
    [Serializable]
    public enum SignalingServerStatus
    {
        /// <summary>
        /// The signaling server is starting up.
        /// </summary>
        Starting,

        /// <summary>
        /// The signaling server is connected.
        /// </summary>
        Connected,

        /// <summary>
        /// The signaling server is idling.
        /// </summary>
        Idle,

        /// <summary>
        /// Fired when there is no contact with the signaling server.
        /// </summary>
        NoContact,

        /// <summary>
        /// Fired when signaling server has denied access.
        /// </summary>
        AccessDenied,

        /// <summary>
        /// Fires when there is an error 
        /// </summary>
        Error,

        /// <summary>
        /// The signaling server certificate is untrusted or corrupt.
        /// </summary>
        TrustFailure,
        /// <summary>
        /// The signaling server's version is not supported.
        /// </summary>
        WrongVersion
    }
}
