using System;
using Telvonex.BodyWornCamera.Network;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.SignalingServerState
{
    /// <summary>
    /// The state of the connection to the signaling server and, when its certificate was not
    /// trusted, the certificate it presented.
    /// </summary>
    [Serializable]
    public class SignalingServerConnectionInfo
    {
        public SignalingServerConnectionInfo(SignalingServerStatus status, CertificateInfo certificateInfo = null)
        {
            Status = status;
            CertificateInfo = certificateInfo;
        }

        public SignalingServerStatus Status { get; }

        public CertificateInfo CertificateInfo { get; }

        public override string ToString() => CertificateInfo == null ? Status.ToString() : $"{Status} {CertificateInfo}";
    }
}
