/*
 * Listens for simple messages with one message id on the communicators of the given servers. It
 * decodes client requests into T, raises OnMessageReceived, and sends data or error responses back
 * to the requesting client. Each request is tracked by its cookie in a context that records the
 * client FQID and a cancellation token, and a client Cancel cancels that token. The message filter
 * is added or removed as each communicator connects or disconnects. Responses must use the cookie
 * of a request already received, and the context ends when its last part is sent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    internal class SimpleMessageServer<T> : IDisposable
    {
        /// <summary>
        /// Listens only on the master site server.
        /// </summary>
        public SimpleMessageServer(string messageId)
            : this(messageId, new List<ServerId>() { EnvironmentManager.Instance.MasterSite.ServerId })
        {
        }

        private readonly string messageId;
        private readonly List<Communicator> communicatorList = new List<Communicator>();
        private readonly SimpleMessagePayloadCoder<T> payloadCoder = new SimpleMessagePayloadCoder<T>();
        /// <summary>
        /// Request contexts keyed by cookie. An entry is removed when its last response part is
        /// sent, or by PurgeRequestContexts after 30 minutes.
        /// </summary>
        private readonly ConcurrentDictionary<string, ServerRequestContext> requestContextMap = new ConcurrentDictionary<string, ServerRequestContext>();

        /// <summary>
        /// Communicators that currently have the filter registered, so AddFilter and RemoveFilter
        /// run at most once per state change.
        /// </summary>
        private readonly ConcurrentDictionary<Communicator, bool> subscribedCommunicators = new ConcurrentDictionary<Communicator, bool>();
        /// <summary>
        /// Only the first handling error goes to the tracker; later errors are only logged.
        /// </summary>
        private bool trackedError;

        public SimpleMessageServer(string messageId, List<ServerId> serverIdList)
        {
            if (string.IsNullOrWhiteSpace(messageId))
            {
                throw new ArgumentException("messageId must not be null or whitespace", nameof(messageId));
            }
            this.messageId = messageId;
            foreach (var s in serverIdList)
            {
                var communicator = Communicator.GetInstance(s);
                communicator.OnConnectedStateChanged += Communicator_OnConnectedStateChanged;
                communicatorList.Add(communicator);

                // The call is not awaited, so the constructor returns before the filter is
                // registered. Registration happens once ConnectAsync sees the communicator
                // connected.
                ConnectAsync(communicator).LogError();
            }
        }

        public event EventHandler<DataReceivedEventArgs<T>> OnMessageReceived;

        public void SendResponse(T data, string cookie, int partIndex = 0, bool isLastPart = true)
        {
            // A large answer can be sent over several calls with the same cookie. For example,
            // send part 0 with isLastPart false, then part 1 with isLastPart true.
            var header = new SimpleMessageHeader(SimpleMessageOrigin.Server, SimpleMessageSignal.Data, cookie,
                payloadCoder.EncodePayload(data),
                partIndex, isLastPart);
            SendResponse(header, cookie, isLastPart);
        }

        public void SendError(Exception exception, string cookie, string errorCode = null)
        {
            // Errors are encoded as SimpleMessageErrorData instead of T, are always single-part,
            // and end the request context.
            var coder = new SimpleMessagePayloadCoder<SimpleMessageErrorData>();
            var header = new SimpleMessageHeader(SimpleMessageOrigin.Server, SimpleMessageSignal.Error, cookie,
                coder.EncodePayload(new SimpleMessageErrorData(exception, errorCode)));
            SendResponse(header, cookie, true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                communicatorList.ForEach(c =>
                {
                    c.OnConnectedStateChanged -= Communicator_OnConnectedStateChanged;
                    c.RemoveFilter(messageId, OnMessage);
                });
                requestContextMap.Values.ToList().ForEach(r => r.Dispose());
            }
        }

        private void SendResponse(SimpleMessageHeader header, string cookie, bool isLastPart)
        {
            // The cookie is unknown if no request arrived with it, or if its context was already
            // removed after a last part or by purging.
            if (!requestContextMap.TryGetValue(cookie, out var context))
            {
                Log.Error("Could not find request context. Responses must be sent in chronological order");
                throw new ArgumentException("Cookie not known");
            }

            var message = new Message(messageId, header.PropertyList);
            var destination = context.Client;
            // Every communicator transmits the message, addressed to the client FQID recorded for
            // this request.
            communicatorList.ForEach(c => c.TransmitMessage(message, destination));

            // Only the last part removes and disposes the context, so any later send with this
            // cookie throws.
            if (isLastPart && requestContextMap.TryRemove(cookie, out var removedContext))
            {
                removedContext.Dispose();
            }
        }

        private ServerRequestContext GetRequestContext(string cookie, FQID source)
        {
            // GetOrAdd keeps the source of the first message with a cookie; later messages with
            // that cookie reuse the same context and client.
            return requestContextMap.GetOrAdd(cookie, a => new ServerRequestContext(source));
        }

        private void PurgeRequestContexts()
        {
            // Limit context lifespan (helps for simple errors and cancellations when client-responses are missed)
            foreach (var key in requestContextMap.Where(r => DateTime.Now - r.Value.Timestamp > TimeSpan.FromMinutes(30)).Select(r => r.Key))
            {
                // TryRemove skips a context that SendResponse has already removed.
                if (requestContextMap.TryRemove(key, out var ctx))
                {
                    ctx.Dispose();
                }
            }
        }

        private async Task ConnectAsync(Communicator communicator)
        {
            // Polls once per second until the communicator reports connected, with no time limit.
            while (!communicator.IsConnected)
            {
                Log.Debug($"SimpleMessageServer({communicator.ServerId.ServerHostname}) initializing...");
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
            SubscribeToMessages(communicator);
        }

        private void SubscribeToMessages(Communicator communicator)
        {
            // TryAdd prevents adding the filter twice when both ConnectAsync and the connected
            // event try to subscribe.
            if (subscribedCommunicators.TryAdd(communicator, true))
            {
                communicator.AddFilter(messageId, OnMessage);
                Log.Debug("SimpleMessageServer - listening on " + messageId + " from site: " + communicator.ServerId.ServerHostname);
            }
        }

        private void UnsubscribeToMessages(Communicator communicator)
        {
            if (subscribedCommunicators.TryRemove(communicator, out _))
            {
                communicator.RemoveFilter(messageId, OnMessage);
                Log.Debug("SimpleMessageServer - stopped listening on " + messageId + " from site: " + communicator.ServerId.ServerHostname);
            }
        }

        private object OnMessage(Message message, FQID dest, FQID source)
        {
            try
            {
                // Messages with any other id are ignored.
                if (message.MessageId == messageId)
                {
                    var header = new SimpleMessageHeader(message.Data);
                    // Purging runs on each incoming message, so stale contexts are cleared only
                    // while messages keep arriving.
                    PurgeRequestContexts();

                    // Newer-version headers are logged and dropped. Messages with Server origin
                    // match neither branch and are ignored.
                    if (header.Version > SimpleMessageHeader.CurrentVersion)
                    {
                        Log.Warn($"Received simple message request with unsupported version: {header.Version}");
                    }
                    else if (header.Origin == SimpleMessageOrigin.Client)
                    {
                        // Requests must fit in one message; only responses may be split into
                        // parts.
                        if (!header.IsLastPart)
                        {
                            throw new Exception("Fragmented requests are not supported");
                        }

                        if (header.Signal == SimpleMessageSignal.Cancel)
                        {
                            // A Cancel for an unknown cookie still creates a context, which then
                            // waits for a Data message or for purging.
                            GetRequestContext(header.Cookie, source).CancelRequest();
                        }
                        else if (header.Signal == SimpleMessageSignal.Data)
                        {
                            // The token goes to subscribers so that a later Cancel with the same
                            // cookie can stop their work.
                            var cancellationToken = GetRequestContext(header.Cookie, source).CancellationToken;
                            var data = payloadCoder.DecodePayload(header.Payload);
                            OnMessageReceived?.Invoke(this, new DataReceivedEventArgs<T>(data, source, header.Cookie, cancellationToken));
                        }
                        else
                        {
                            throw new Exception($"Unknown message signal: {header.Signal}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!trackedError)
                {
                    trackedError = true;
                    Tracker.Instance.TrackError("Simple Message Handling Error", ex);
                }
                else
                {
                    Log.Error("Error when handling SimpleMessage: " + ex.Message);
                }
            }
            // Returns null for every message, including ignored and failed ones.
            return null;
        }

        /// <summary>
        /// Keeps the filter in step with the connection: subscribe on connect, unsubscribe on
        /// disconnect.
        /// </summary>
        private void Communicator_OnConnectedStateChanged(object sender, EventArgs e)
        {
            try
            {
                var communicator = (Communicator)sender;
                if (communicator.IsConnected)
                {
                    SubscribeToMessages(communicator);
                }
                else
                {
                    UnsubscribeToMessages(communicator);
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackError("CommunicationLost Handler Error", ex);
            }
        }
    }
}
