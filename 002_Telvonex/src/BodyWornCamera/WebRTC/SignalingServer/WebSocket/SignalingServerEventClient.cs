/*
 * Keeps a websocket subscription to the signaling server's event stream alive and turns incoming
 * notifications into live-stream, position and connection-state events. Start runs a reconnect
 * loop in the background. The loop builds a fresh WebSocketClient, blocks until CloseWebSocket
 * signals disconnectedEvent, waits 15 seconds and tries again until Stop cancels the token. The
 * socket's state callback records the status the loop checks, sends the event subscription request
 * on connect and tears the socket down on any other state. Message callbacks parse the method and
 * the event type, then deserialize the payload and raise the matching event.
 */
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.CloudEvent;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.SignalingServerState;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.EventCloudData;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Send;
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.Events;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket
{
    public class SignalingServerEventClient : IDisposable
    {
        private readonly WebRtcLog webRtcLog;
        /// <summary>
        /// Cancelled by Stop; it ends the reconnect loop and aborts a pending connect or delay.
        /// </summary>
        private readonly CancellationTokenSource cts;
        private readonly IEventTypeParserService eventTypeParserService;
        private readonly IEventMethodParserService eventMethodParserService;
        private readonly ProcessCloudEventDataService processEventDataService;
        private readonly WebRTCConnectionInfo webRTCConnectionInfo;

        /// <summary>
        /// Released by CloseWebSocket to wake the reconnect loop; a new instance is made for each
        /// connection attempt.
        /// </summary>
        private AutoResetEvent disconnectedEvent;
        private WebSocketClient? signalingServerWebSocket;
        /// <summary>
        /// Written only by the socket's state callback; the reconnect loop reads it to decide
        /// whether to connect or to wait.
        /// </summary>
        private SignalingServerConnectionInfo signalingServerInfo;

        private bool disposedValue;

        public SignalingServerEventClient(WebRTCConnectionInfo webRTCConnectionInfo)
        {
            webRtcLog = new WebRtcLog("CloudEvent");
            cts = new CancellationTokenSource();
            this.webRTCConnectionInfo = webRTCConnectionInfo;
            eventTypeParserService = new EventTypeParserService();
            eventMethodParserService = new EventMethodParserService();
            processEventDataService = new ProcessCloudEventDataService();
            disconnectedEvent = new AutoResetEvent(false);
            signalingServerInfo = new SignalingServerConnectionInfo(SignalingServerStatus.NoContact);
        }

        public virtual event EventHandler<LiveStreamEventArgs>? OnLiveStreamEvent;
        public virtual event EventHandler<PositionEventArgs>? OnPositionEvent;
        public virtual event EventHandler<SignalingServerStateEventArgs>? OnEventClientState;

        public void Start()
        {
            // Not awaited, so Start returns at once while the loop runs in the background.
            ConnectAsync().Track(TrackerFactory.Instance, "Connect SignalingServerEventClient");
        }

        public void Stop()
        {
            // Cancelling first means the loop will not start another attempt once CloseWebSocket
            // releases it.
            cts.Cancel();
            CloseWebSocket();
        }

        private async Task ConnectAsync()
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // Status changes only through the state callback, so after a failed or closed
                    // connection it is no longer Connected and a new socket is built.
                    if (signalingServerInfo.Status != SignalingServerStatus.Connected)
                    {
                        AutoResetEvent previousEvent = disconnectedEvent;
                        disconnectedEvent = new AutoResetEvent(false);
                        previousEvent.Dispose();
                        signalingServerWebSocket = new WebSocketClient(webRTCConnectionInfo, webRtcLog);
                        signalingServerWebSocket.OnSignalingServerState += SignalingServerWebSocket_OnSignalingServerState;
                        signalingServerWebSocket.OnMessageEvent += SignalingServerWebSocket_OnMessageEvent;
                        // The handlers are attached before connecting, so the first state change
                        // and the first messages reach this client.
                        await signalingServerWebSocket.ConnectAsync("/vapix/ws-data-stream?sources=events", cts.Token);
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug($"SignalingServerEventClient error {ex.Message}");
                    // Drops the half-built socket and sets the event, so the loop goes straight on
                    // to the delay.
                    CloseWebSocket();
                }

                if (signalingServerInfo.Status == SignalingServerStatus.Connected)
                {
                    // Blocks a thread synchronously until CloseWebSocket calls Set, either from a
                    // non-connected state callback or from Stop.
                    disconnectedEvent.WaitOne();
                }

                // After Stop this throws OperationCanceledException, which leaves the loop and
                // ends the task; otherwise it spaces reconnect attempts 15 seconds apart.
                await Task.Delay(15 * 1000, cts.Token);
                Log.Debug($"Try to reconnect to signaling server events state " +
                    $"{signalingServerInfo.Status} " +
                    $"{webRTCConnectionInfo.SignalingServerAddress}");
            }
        }

        private void SignalingServerWebSocket_OnSignalingServerState(object sender, SignalingServerStateEventArgs e)
        {
            Log.Debug($"SignalingEventServer state {e.SignalingServerConnectionInfo.Status}");
            // Subscribers get a new args object carrying the same connection info the socket
            // reported.
            OnEventClientState?.Invoke(this, new SignalingServerStateEventArgs(e.SignalingServerConnectionInfo));
            signalingServerInfo = e.SignalingServerConnectionInfo;

            if (e.SignalingServerConnectionInfo.Status == SignalingServerStatus.Connected)
            {
                // Sent on every successful connect, because each reconnect uses a new socket with
                // no subscription yet.
                signalingServerWebSocket.SendMessage(JsonConvert.SerializeObject(new ConfigureCloudEvents()));
            }
            else
            {
                // Any status other than Connected tears the socket down, and that also releases
                // the blocked reconnect loop.
                CloseWebSocket();
            }
        }

        private void SignalingServerWebSocket_OnMessageEvent(object sender, SocketMessageEventArgs e)
        {
            try
            {
                // The method is read first; only Notify messages are deserialized further, and
                // Configure replies are only logged.
                switch (eventMethodParserService.Parse(e.Message))
                {
                    case EventMethod.Configure:
                        ParseConfigureMessage(e.Message);
                        break;

                    case EventMethod.Notify:
                        ParseNotifyMessage(e.Message);
                        break;

                    case EventMethod.Unknown:
                        Log.Debug("Unknown EventMethod");
                        break;

                    default:
                        Log.Debug("Parsing error");
                        break;
                }
            }
            catch (JsonSerializationException ex)
            {
                // Malformed JSON is logged and dropped; exception types other than these two are
                // not caught here.
                Log.Debug($"Failed to parse incoming message with type {ex}.");
            }
            catch (JsonReaderException ex)
            {
                Log.Debug($"Failed to parse incoming message with type {ex}.");
            }
        }

        private void CloseWebSocket()
        {
            // Taking the socket out of the field first makes repeated or concurrent calls, such as
            // Stop during a failed connect, do nothing further.
            var webSocket = System.Threading.Interlocked.Exchange(ref signalingServerWebSocket, null);
            if (webSocket != null)
            {
                // Handlers are removed before disposal, so callbacks from the old socket no longer
                // reach this client.
                webSocket.OnSignalingServerState -= SignalingServerWebSocket_OnSignalingServerState;
                webSocket.OnMessageEvent -= SignalingServerWebSocket_OnMessageEvent;
                webSocket.Dispose();
                // Wakes the reconnect loop blocked in WaitOne.
                disconnectedEvent.Set();
            }
        }

        private void ParseConfigureMessage(string message)
        {
            Log.Debug($"Configure {message}");
        }

        private void ParseNotifyMessage(string message)
        {
            // The message is parsed once here for its type and deserialized again below for its
            // payload.
            switch (eventTypeParserService.Parse(message))
            {
                case EventType.Connected:
                case EventType.Disconnected:
                case EventType.Resumed:
                case EventType.StreamStarted:
                case EventType.StreamStopped:
                    // Connection and stream lifecycle types all go to the live-stream event; when
                    // TryGetEventData fails, the notification is dropped without a log line.
                    if (processEventDataService.TryGetEventData(
                        JsonConvert.DeserializeObject<ReceiveNotifyCloudEvents>(message).Params.Notification.Message.Data.Event,
                        out EventData streamEventData))
                    {
                        HandleStreamEvent(streamEventData);
                    }
                    break;

                case EventType.Positioning:
                    if (processEventDataService.TryGetEventData(
                        JsonConvert.DeserializeObject<ReceiveNotifyCloudEvents>(message).Params.Notification.Message.Data.Event,
                        out EventData positionEventData))
                    {
                        HandlePositionEvent(positionEventData);
                    }
                    break;

                case EventType.Unknown:
                    Log.Debug("Unknown EventType");
                    break;

                default:
                    Log.Debug("Error parsing EventType");
                    break;
            }
        }

        private void HandleStreamEvent(EventData eventData)
        {
            Log.Debug($"Live event received " +
                $"type {eventData.EventType} " +
                $"subject {eventData.Subject} " +
                $"SessionId {eventData.SessionId} " +
                $"BearerId {eventData.BearerId} " +
                $"BearerName {eventData.BearerName}");

            // Position data is not forwarded here; HandlePositionEvent carries the time and the
            // coordinates instead.
            OnLiveStreamEvent?.Invoke(this, new LiveStreamEventArgs(new LiveStreamEvent(
                eventData.EventType,
                eventData.Subject,
                eventData.SessionId,
                eventData.BearerId,
                eventData.BearerName)));
        }

        private void HandlePositionEvent(EventData eventData)
        {
            OnPositionEvent?.Invoke(this, new PositionEventArgs(
                eventData.Subject,
                eventData.SessionId,
                eventData.BearerId,
                eventData.BearerName,
                eventData.Time,
                eventData.Lat,
                eventData.Lon));
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose( bool disposing )' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes a second Dispose call a no-op.
            if (!disposedValue)
            {
                if (disposing)
                {
                    Stop();
                    cts.Dispose();
                    disconnectedEvent.Dispose();
                    signalingServerWebSocket?.Dispose();
                }

                disposedValue = true;
            }
        }
    }
}
