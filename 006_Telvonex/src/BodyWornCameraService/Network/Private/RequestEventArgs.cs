using System;
using System.Net;

namespace Telvonex.BodyWornCameraService.Network.Private
{
    /// <summary>
    /// Streaming request event arguments.
    /// </summary>
    internal class RequestEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequestEventArgs"/> class.
        /// </summary>
        /// <param name="httpListenerRequest">The current <see cref="HttpListenerRequest"/>. </param>
        public RequestEventArgs(HttpListenerRequest httpListenerRequest)
        {
            Request = httpListenerRequest;
        }

        /// <summary>
        /// Gets the current <see cref="HttpListenerRequest"/>.
        /// </summary>
        public HttpListenerRequest Request { get; private set; }
    }
}
