/*
 * Disposable listener that raises OnRequest for incoming HTTP requests after Start.
 */
using System;

namespace Telvonex.BodyWornCameraService.Network.Private
{
    internal interface IHttpStreamingRequestListener : IDisposable
    {
        event EventHandler<RequestEventArgs> OnRequest;
        void Start();
    }
}
