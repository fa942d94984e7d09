/*
 * Maps the wanted end point to a server type: XPES for the event server and XPCORS for anything
 * else. It broadcasts a WhoAreOnline request on the master site's communicator and waits for the
 * first response that lists an end point of that type. A temporary filter catches the responses
 * and completes a TaskCompletionSource. The filter is removed on every exit, including timeout and
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.SystemControl.Communication
{
    /// <summary>
    /// Finds the end point of a known server among the end points online on the master site
    /// (MessageCommunication's WhoAreOnline request).
    /// </summary>
    [Localizable(false)]
    internal class KnownEndPointService : IKnownEndPointService
    {
        private static readonly TimeSpan ResponseTimeout = TimeSpan.FromSeconds(10);

        public FQID FindFqidForKnownEndPoint(KnownEndpoint knownEndpoint, CancellationToken ct = default)
        {
            var serverType = knownEndpoint == KnownEndpoint.EventServer ? "XPES" : "XPCORS";
            var communicator = Communicator.GetInstance(EnvironmentManager.Instance.MasterSite.ServerId);
            var found = new TaskCompletionSource<FQID>();

            MessageReceiver receiver = (message, destination, source) =>
            {
                if (message.Data is IEnumerable<EndPointIdentityData> endPoints)
                {
                    var endPoint = endPoints.FirstOrDefault(e => e.EndPointFQID.ServerId.ServerType == serverType);
                    if (endPoint != null)
                    {
                        // TrySetResult keeps only the first match. Later responses that arrive
                        // before the filter is removed change nothing.
                        found.TrySetResult(endPoint.EndPointFQID);
                    }
                }

                return null;
            };

            // The filter is registered before transmitting, so a fast response is not missed.
            communicator.AddFilter(MessageCommunication.WhoAreOnlineResponse, receiver);
            try
            {
                communicator.TransmitMessage(new Message(MessageCommunication.WhoAreOnlineRequest));
                // Blocks the calling thread for up to 10 s. Cancelling ct makes Wait throw
                // OperationCanceledException.
                if (!found.Task.Wait((int)ResponseTimeout.TotalMilliseconds, ct))
                {
                    throw new TimeoutException($"No {knownEndpoint} end point is online");
                }

                // The result is already set at this point, so this does not block.
                return found.Task.Result;
            }
            finally
            {
                communicator.RemoveFilter(MessageCommunication.WhoAreOnlineResponse, receiver);
            }
        }
    }
}
