/*
 * Pairs a client end point with the local time its request arrived and with a token that
 * CancelRequest cancels. Handlers that watch CancellationToken see the request's cancellation.
 */
using System;
using System.Threading;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    /// <summary>
    /// One client request being served: who asked, since when, and whether it was cancelled.
    /// </summary>
    internal class ServerRequestContext : IDisposable
    {
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public ServerRequestContext(FQID client)
        {
            Client = client;
            Timestamp = DateTime.Now;
            CancellationToken = cancellationTokenSource.Token;
        }

        public FQID Client { get; }

        public DateTime Timestamp { get; }

        public CancellationToken CancellationToken { get; }

        public void CancelRequest()
        {
            cancellationTokenSource.Cancel();
        }

        public void Dispose()
        {
            // After Dispose, CancelRequest throws ObjectDisposedException, so any cancelling must
            // happen before disposal.
            cancellationTokenSource.Dispose();
        }
    }
}
