/*
 * Each SendMessageAsync call tags its request with a cookie and registers a receiver filter for
 * the message id. It then transmits the encoded payload to each destination and waits until enough
 * sources have finished, the timeout passes or ct is cancelled. The receiver ignores messages that
 * are not from a server or carry another cookie. It passes decoded data parts to
 * OnResponseReceived and stores decoded error parts on the record of the source that sent them.
 * After the wait, all error records are thrown together as a SimpleMessageClientException. On
 * cancellation, a Cancel signal goes to the same destinations before the exception is rethrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    /// <summary>
    /// The client side of <see cref="SimpleMessageServer{T}"/>: sends one request to end points and
    /// raises <see cref="OnResponseReceived"/> for each response part until every end point (or the
    /// first, when not waiting for all) has sent its last part or an error. Without end points the
    /// request goes to all, and responses are taken until the timeout.
    /// </summary>
    internal class SimpleMessageClient<T>
    {
        private readonly string messageId;
        private readonly Communicator communicator;
        private readonly SimpleMessagePayloadCoder<T> payloadCoder = new SimpleMessagePayloadCoder<T>();
        private readonly SimpleMessagePayloadCoder<SimpleMessageErrorData> errorCoder = new SimpleMessagePayloadCoder<SimpleMessageErrorData>();

        public SimpleMessageClient(string messageId)
            : this(messageId, EnvironmentManager.Instance.MasterSite.ServerId)
        {
        }

        public SimpleMessageClient(string messageId, ServerId serverId)
        {
            if (string.IsNullOrWhiteSpace(messageId))
            {
                throw new ArgumentException("messageId must not be null or whitespace", nameof(messageId));
            }

            this.messageId = messageId;
            communicator = Communicator.GetInstance(serverId);
        }

        public event EventHandler<DataReceivedEventArgs<T>> OnResponseReceived;

        public async Task SendMessageAsync(T data, IEnumerable<FQID> endPoints, bool waitAll, int timeoutSec, string cookie, CancellationToken ct)
        {
            // A null cookie gets a fresh GUID, so replies to concurrent requests on the same
            // message id can be told apart.
            cookie = cookie ?? Guid.NewGuid().ToString();
            var sources = new ConcurrentDictionary<FQID, SourceInfo>();
            // A null end point list becomes a single null destination, which Transmit passes to
            // TransmitMessage unchanged.
            var destinations = endPoints?.ToList() ?? new List<FQID> { null };
            // Example: with three end points, waitAll completes after 3 finished sources and no
            // waitAll after 1. With no end points, int.MaxValue is never reached, so only the
            // timeout or ct ends the wait.
            var expectedSources = endPoints == null ? int.MaxValue : waitAll ? destinations.Count : 1;
            // RunContinuationsAsynchronously keeps the awaiting code off the receiver's thread
            // when TrySetResult is called.
            var completed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            MessageReceiver receiver = (message, destination, source) =>
            {
                try
                {
                    var header = new SimpleMessageHeader(message.Data);
                    if (header.Origin != SimpleMessageOrigin.Server || header.Cookie != cookie)
                    {
                        return null;
                    }

                    // A source record is created on the source's first matching message, so
                    // sources that never answer are never counted.
                    var sourceInfo = sources.GetOrAdd(source, s => new SourceInfo());
                    if (header.Signal == SimpleMessageSignal.Data)
                    {
                        // Handlers run synchronously on the receiver thread, before this part is
                        // recorded for its source.
                        OnResponseReceived?.Invoke(this, new DataReceivedEventArgs<T>(payloadCoder.DecodePayload(header.Payload), source, cookie, ct));
                        lock (sourceInfo)
                        {
                            sourceInfo.ReportResponse(header);
                        }
                    }
                    else if (header.Signal == SimpleMessageSignal.Error)
                    {
                        sourceInfo.ErrorData = errorCoder.DecodePayload(header.Payload);
                    }

                    // Recounted after every message. A source counts as done once it has sent its
                    // last part or any error.
                    if (sources.Values.Count(s => s.IsAllResponsesReceived || s.ErrorData != null) >= expectedSources)
                    {
                        completed.TrySetResult(true);
                    }
                }
                catch (Exception ex)
                {
                    // A decoding or handler exception fails the whole request.
                    completed.TrySetException(ex);
                }

                return null;
            };

            communicator.AddFilter(messageId, receiver);
            try
            {
                Transmit(new SimpleMessageHeader(SimpleMessageOrigin.Client, SimpleMessageSignal.Data, cookie, payloadCoder.EncodePayload(data)), destinations);

                // Values above int.MaxValue / 1000 (2,147,483 s) mean waiting without a timeout.
                var timeout = timeoutSec > int.MaxValue / 1000 ? Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(timeoutSec);
                using (ct.Register(() => completed.TrySetCanceled()))
                {
                    // With no end points, running into the timeout is the normal end rather than
                    // an error.
                    if (await Task.WhenAny(completed.Task, Task.Delay(timeout)) != completed.Task && endPoints != null)
                    {
                        throw new TimeoutException($"No complete response to {messageId} within {timeoutSec} s");
                    }

                    // Awaiting rethrows a receiver exception or, after cancellation,
                    // TaskCanceledException. After a broadcast timeout the task is still pending
                    // and is not awaited.
                    if (completed.Task.IsCompleted || ct.IsCancellationRequested)
                    {
                        await completed.Task;
                    }
                }

                // Errors are collected on every path that reaches this point, including a
                // broadcast that ended by timeout.
                var errors = sources.Where(s => s.Value.ErrorData != null).ToDictionary(s => s.Key, s => s.Value.ErrorData);
                if (errors.Any())
                {
                    throw new SimpleMessageClientException(errors);
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug($"SimpleMessageClient - request {cookie} on {messageId} cancelled");
                // Tells the servers to stop working on this cookie, using the same destinations as
                // the request.
                Transmit(new SimpleMessageHeader(SimpleMessageOrigin.Client, SimpleMessageSignal.Cancel, cookie), destinations);
                throw;
            }
            finally
            {
                communicator.RemoveFilter(messageId, receiver);
            }
        }

        private void Transmit(SimpleMessageHeader header, IEnumerable<FQID> endPoints)
        {
            foreach (var endPoint in endPoints)
            {
                // The header's property list is the message data, which the receiver reads back
                // through SimpleMessageHeader.
                communicator.TransmitMessage(new Message(messageId, header.PropertyList), endPoint);
            }
        }
    }

}
