using System;
using System.Threading;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    /// <summary>
    /// The data of one simple message, with the end point it came from and the cookie of its request.
    /// </summary>
    public class DataReceivedEventArgs<T> : EventArgs
    {
        public DataReceivedEventArgs(T data, FQID source, string cookie, CancellationToken cancellationToken)
        {
            Data = data;
            Source = source;
            Cookie = cookie;
            CancellationToken = cancellationToken;
        }

        public T Data { get; }

        public FQID Source { get; }

        public string Cookie { get; }

        /// <summary>
        /// Cancelled when the client cancels its request.
        /// </summary>
        public CancellationToken CancellationToken { get; }
    }
}
