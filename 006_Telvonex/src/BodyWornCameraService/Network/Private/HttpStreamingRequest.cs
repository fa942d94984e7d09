/*
 * Pairs a path prefix with optional GET, POST and PUT handlers, which SwiftHttpListener fills in
 * and passes to each listener bound to that prefix.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.BodyWornCameraService.Network.Private
{
    /// <summary>
    /// Stores actions associated with the specified requestAddress.
    /// This class is introduced to improve readability of HttpStreamingRequestListener class
    /// </summary>
    class HttpStreamingRequest
    {
        public HttpStreamingRequest(string requestAddress)
        {
            RequestAddress = requestAddress;
        }

        public string RequestAddress { get; }

        /// <summary>
        /// Handlers left unset stay null; each one receives the listener context and a cancellation
        /// token and returns a task.
        /// </summary>
        public Func<HttpListenerContext, CancellationToken, Task> StreamingGetAction { get; set; }

        public Func<HttpListenerContext, CancellationToken, Task> StreamingPostAction { get; set; }

        public Func<HttpListenerContext, CancellationToken, Task> StreamingPutAction { get; set; }
    }
}
