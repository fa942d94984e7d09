/*
 * Carries a change of the signaling connection state. ConnectSessionAsync waits for the first one
 * to decide whether connecting worked.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.SignalingServerState
{
    public class SignalingServerStateEventArgs : EventArgs
    {
        public SignalingServerStateEventArgs(SignalingServerConnectionInfo signalingServerConnectionInfo)
        {
            SignalingServerConnectionInfo = signalingServerConnectionInfo;
        }

        public SignalingServerConnectionInfo SignalingServerConnectionInfo { get; }
    }
}
