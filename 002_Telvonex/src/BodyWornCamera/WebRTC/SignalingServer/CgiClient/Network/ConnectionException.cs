/*
 * Exception raised when a request to the signaling server fails. It has the usual constructors,
 * including the serialization one that goes with the Serializable attribute.
 */
using System;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.CgiClient.Network
{
    /// <summary>
    /// A request to the signaling server failed.
    /// </summary>
    [Serializable]
    public class ConnectionException : Exception
    {
        public ConnectionException()
        {
        }

        public ConnectionException(string message) : base(message)
        {
        }

        public ConnectionException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Used by runtime serialization to rebuild the exception from stored data.
        /// </summary>
        protected ConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
