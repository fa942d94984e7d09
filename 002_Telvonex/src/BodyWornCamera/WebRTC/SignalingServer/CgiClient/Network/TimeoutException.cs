/*
 * Marks a connection failure caused by a timeout. Inside this namespace, the name refers to this
 * type rather than the system timeout exception.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.CgiClient.Network
{
    [Serializable]
    public class TimeoutException: ConnectionException
    {
        public TimeoutException()
        { }

        public TimeoutException(string message) : base(message)
        {}

        public TimeoutException(string message, Exception inner) : base(message, inner)
        {}
    }
}
