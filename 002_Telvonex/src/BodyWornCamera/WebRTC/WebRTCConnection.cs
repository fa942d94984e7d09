/*
 * Runs one camera's live WebRTC session and keeps re-establishing it until stopped. StartWebRTC
 * starts the StartAsync loop without awaiting it. In each round where a video or audio feed is
 * enabled, the loop opens a signaling client if none exists, prepares the media buffers and
 * requests a session; the OnInitSession reply then builds a WebRTCSession. Peer and signaling
 * events set webRTCConnectionStatus, and the loop rechecks it every 20 s, or at once when
 * checkConnectionStateCts is cancelled. Between rounds it closes the session and waits on
 * reconnectionTimeout, while StopWebRTC cancels cts to end everything and sends end-of-session
 * telemetry.
 */
using Telvonex.BodyWornCamera.Network;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.PeerToPeer;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket;
using Telvonex.BodyWornCamera.WebRTC.SIPSorceryLogging;
using Telvonex.BodyWornCamera.WebRTC.Stats;
using Telvonex.BodyWornCamera.WebRTC.RTPBuffer;
using Telvonex.BodyWornCamera.WebRTC.WebRTCClientHandler;
using Telvonex.OptimizerCommon.Util;
using SIPSorcery.Net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using Telvonex.LoggerRegistryConfig;
using Telvonex.ApplicationTracking;

namespace Telvonex.BodyWornCamera.WebRTC
{
    public class WebRTCConnection : IDisposable
    {
        /// <summary>
        /// Signaling errors whose code contains this text are only logged; see
        /// SignalingServerWebSocket_OnError.
        /// </summary>
        private const string ToManyClientsErrorCode = "1202";
        private const int MaxSocketReconnectAttempts = 3;
        private const int SocketReconnectTimeoutMs = 3000;
        /// <summary>
        /// Period of the check loop: WaitCheckConnectionStateAsync returns after this long even if
        /// nothing wakes it.
        /// </summary>
        private readonly TimeSpan maxConnectingTime = TimeSpan.FromSeconds(20);
        /// <summary>
        /// 5 minutes, or 300000 ms; CheckConnectingState reports failure once the Connecting state
        /// has lasted longer than this.
        /// </summary>
        private readonly long maxWaitForConnectionMs = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
        private readonly WebRTCConnectionInfo webRTCConnectionInfo;
        private readonly WebRTCSessionInfo webRTCSessionInfo;
        /// <summary>
        /// Cancelled only by StopWebRTC. It ends the reconnect loop and the socket retry delay, and
        /// its token is also passed to reconnectionTimeout and to each buffer's NewSession.
        /// </summary>
        private readonly CancellationTokenSource cts;
        private readonly ReconnectionTimeout reconnectionTimeout;
        /// <summary>
        /// Accumulates time spent Connecting; it is started for each new session and reset by
        /// CheckConnectingState once the status has left Connecting.
        /// </summary>
        private readonly Stopwatch connectingStateTimer = new Stopwatch();
        private readonly WebRtcLog webRtcLog;
        private readonly SessionStatistics statistics;

        private SignalingServerPeerToPeerClient peerToPeerClient;
        private WebRTCSession webRTCSession;
        /// <summary>
        /// Set by the OnCloseFeed handler to make the check loop end the session; cleared at the
        /// start of each round and by CloseSession.
        /// </summary>
        private bool closeSession;
        private WebRTCConnectionStatus webRTCConnectionStatus;
        /// <summary>
        /// Cancelling this wakes WaitCheckConnectionStateAsync early. It is replaced after each
        /// cancellation and for each new session, so one cancel wakes only one wait.
        /// </summary>
        private CancellationTokenSource checkConnectionStateCts = new CancellationTokenSource();
        private string sessionId;
        private const int StatsLogIntervalMinutes = 5;
        /// <summary>
        /// Static, so it is shared by every connection in the process and keeps the largest
        /// StatsMaxSimultaneousSessions any of them was built with.
        /// </summary>
        private static int statsMaxSimultaneousSessions;
        private bool disposedValue;

        /// <summary>
        /// A round starts a session only when at least one of the two feeds is enabled; otherwise
        /// the loop just waits and checks again.
        /// </summary>
        private bool HasActiveFeed => 
            this.webRTCSessionInfo.VideoRTPMediaFrameBuffer.FeedEnabled || this.webRTCSessionInfo.AudioRTPMediaFrameBuffer.FeedEnabled;
        
        public WebRTCConnection(WebRTCConnectionInfo webRTCConnectionInfo, WebRTCSessionInfo webRTCSessionInfo)
        {
            // Telemetry gets the hashed target id, while the log prefix below uses the raw id.
            string cameraId = HashUtil.GetHashedId(webRTCSessionInfo.TargetId);
            this.webRtcLog = new WebRtcLog(webRTCSessionInfo.TargetId);
            this.statistics = new SessionStatistics(string.Empty, TimeSpan.FromMinutes(StatsLogIntervalMinutes), this.webRtcLog);
            // Raised before the event below, so MaxLiveSession reports the largest value seen so
            // far, this connection's included.
            statsMaxSimultaneousSessions = Math.Max(webRTCSessionInfo.StatsMaxSimultaneousSessions, statsMaxSimultaneousSessions);

            this.webRTCConnectionInfo = webRTCConnectionInfo;
            cts = new CancellationTokenSource();
            reconnectionTimeout = new ReconnectionTimeout(cts.Token, webRtcLog);
            sessionId = webRTCSessionInfo.SessionId;
            this.webRTCSessionInfo = webRTCSessionInfo;

            var stats = new Dictionary<string, string>
            {
                { "CameraId", cameraId },
                { "SessionId", webRTCSessionInfo.SessionId }
            };
            var metrics = new Dictionary<string, double>
            {
                { "MaxLiveSession", statsMaxSimultaneousSessions }
            };
            TrackerFactory.Instance.TrackEvent("Live Session Started", stats, metrics);
        }
        
        public void StartWebRTC()
        {
            var logFactory = new SIPSorceryLoggerFactory();
            // Routes SIPSorcery errors into this connection's log; LogFactory.Set is a static
            // call, so the last connection to start sets it for the whole library.
            logFactory.AddProvider(new ContextualLoggerProvider(new SIPSorceryLoggerProvider(Microsoft.Extensions.Logging.LogLevel.Error, webRtcLog)));
            SIPSorcery.LogFactory.Set(logFactory);
            // StartAsync is not awaited, so this returns while the reconnect loop keeps running in
            // the background.
            StartAsync().Track(TrackerFactory.Instance, "Connect WebRTCConnection");
        }

        /// <summary>
        /// The sessionId argument only decides whether the end event is sent, and it must equal
        /// webRTCSessionInfo.SessionId for that.
        /// </summary>
        public void StopWebRTC(string sessionId)
        {
            // Cancelling first makes the peer state handler ignore later events, so the Stopped
            // status set below is not overwritten; it also wakes the loop so it exits.
            cts.Cancel();
            CloseWebSocket();
            webRTCSession?.CloseSession();
            webRTCSession = null;
            SetConnectionStatus(WebRTCConnectionStatus.Stopped);

            var stat = statistics.GetStats();
            // Sessions that never got a connection type are not reported; duration is rounded to
            // whole seconds, so 95.6 s is sent as 96.
            if (!stat.ConnectionType.Equals(SessionStatistics.NotConnected) && sessionId == webRTCSessionInfo.SessionId)
            {
                var stats = new Dictionary<string, string> 
                {
                    {"CameraId", HashUtil.GetHashedId(webRTCSessionInfo.TargetId) },
                    {"SessionId", webRTCSessionInfo.SessionId }, 
                    {"ConnectionType", stat.ConnectionType}
                };
                var metrics = new Dictionary<string, double> 
                { 
                    { "DurationSeconds", Math.Round(stat.Duration.TotalSeconds) }, 
                    { "MissingPackages", stat.MissingPackages }, 
                    { "DroppedPackages", stat.DroppedPackages }, 
                    { "AvgBitrateKbps", stat.AvgBitrateKbps } 
                };
                TrackerFactory.Instance.TrackEvent("Live Session Ended", stats, metrics);
            }           
        }

        /// <summary>
        /// Cancels checkConnectionStateCts so a pending check wait returns at once, then calls
        /// CancelTimeout on reconnectionTimeout.
        /// </summary>
        public void ResumeWebRTC()
        {
            checkConnectionStateCts.Cancel();
            reconnectionTimeout.CancelTimeout();
        }

        /// <summary>
        /// Only forwards to reconnectionTimeout; the connection status is not changed here.
        /// </summary>
        public void WebRTCDisconnected()
        {
            reconnectionTimeout.SetDisconnected();
        }

        private async Task StartAsync()
        {
            try
            {
                if (!HasActiveFeed)
                {
                    webRtcLog.Debug("No active device feed for " + sessionId);
                }

                while (!cts.IsCancellationRequested)
                {
                    // Clears any close request left from the previous round before a new session
                    // starts.
                    closeSession = false;

                    if (HasActiveFeed)
                    {
                        await StartNewSessionAsync();
                        bool isFailedState;
                        // Each pass waits up to 20 s and repeats only while the status is still
                        // Connected, the Connecting timeout has not fired, nothing was cancelled
                        // and no close was requested. So a session still Connecting when the first
                        // wait ends also leaves this loop.
                        do
                        {
                            await WaitCheckConnectionStateAsync();
                            isFailedState = CheckConnectingState();

                            if (webRTCConnectionStatus == WebRTCConnectionStatus.Connected)
                            {
                                // Once connected, the signaling socket is closed; the next
                                // StartNewSessionAsync opens a new one because peerToPeerClient is
                                // then null.
                                CloseWebSocket();
                            }
                        }
                        while (webRTCConnectionStatus == WebRTCConnectionStatus.Connected && !isFailedState && !cts.IsCancellationRequested && !closeSession);
                    }

                    if (!cts.IsCancellationRequested)
                    {
                        // Tears the session down and waits on reconnectionTimeout, telling it
                        // whether the feed is missing; the outer loop then checks the feed again
                        // before another session.
                        CloseSession();
                        await reconnectionTimeout.WaitBeforeReconnectAsync(!HasActiveFeed);

                        if (HasActiveFeed)
                        {
                            webRtcLog.Debug("Restart WebRTC");
                        }
                    }
                }

                if (cts.IsCancellationRequested)
                {
                    webRtcLog.Debug("WebRTCConnection canceled stop retrying");
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop for good, including a third socket failure from
                // StartWebSocketAsync or the cancellation of its retry delay.
                webRtcLog.Debug($"WebRTC Error stop reconnecting {e}");
                CloseWebSocket();
            }
        }

        private bool CheckConnectingState()
        {
            // True only when still Connecting after more than maxWaitForConnectionMs; any other
            // status stops and zeroes the timer below.
            var forStateChange = webRTCConnectionStatus == WebRTCConnectionStatus.Connecting && connectingStateTimer.ElapsedMilliseconds > maxWaitForConnectionMs;
            if (forStateChange)
            {
                webRtcLog.Debug($"Connecting state for {maxWaitForConnectionMs / 1000} s, " +
                    $"stop connecting");
            }

            if (webRTCConnectionStatus != WebRTCConnectionStatus.Connecting)
            {
                connectingStateTimer.Reset();
            }

            return forStateChange;
        }

        private async Task WaitCheckConnectionStateAsync()
        {
            // Task.Delay(-1) never ends on its own, so it completes only when
            // checkConnectionStateCts is cancelled; WhenAny does not throw for a cancelled task,
            // so cancelling either token just returns early.
            await Task.WhenAny(Task.Delay(maxConnectingTime, cts.Token), Task.Delay(-1, checkConnectionStateCts.Token));
            // Drop the previous token if it was canceled for new API call on app resume
            if (checkConnectionStateCts.Token.IsCancellationRequested)
            {
                checkConnectionStateCts = new CancellationTokenSource();
            }
        }

        private async Task StartNewSessionAsync()
        {
            webRtcLog.Debug("Start webRTC client " + sessionId);

            // The socket is opened only when none exists, so after a round that never connected,
            // the existing client is reused for the new InitSession.
            if (peerToPeerClient == null)
            {
                await StartWebSocketAsync();
            }

            // Both media buffers and the metadata buffer are prepared for the new session before
            // it is requested.
            webRTCSessionInfo.VideoRTPMediaFrameBuffer.NewSession(cts.Token, webRTCSessionInfo.TargetId, webRtcLog);
            webRTCSessionInfo.AudioRTPMediaFrameBuffer.NewSession(cts.Token, webRTCSessionInfo.TargetId, webRtcLog);
            webRTCSessionInfo.MetadataBuffer.NewSession();
            peerToPeerClient.InitSession(sessionId);
            reconnectionTimeout.RestartTimer();

            // Connecting does not cancel checkConnectionStateCts; the token is then replaced so a
            // cancel left from the old session cannot cut the first wait short.
            SetConnectionStatus(WebRTCConnectionStatus.Connecting);
            checkConnectionStateCts = new CancellationTokenSource();
            // Start resumes rather than zeroes, so if the previous session ended while still
            // Connecting, its time carries over into this one.
            connectingStateTimer.Start();
            webRtcLog.Debug("Create new session");
        }

        private void CloseSession()
        {
            if (closeSession)
            {
                webRtcLog.Debug("Actively closed session");
            }
            // Runs for every end of session, whether the close was requested or the connection
            // failed.
            statistics.Disconnected();
            webRTCSession?.CloseSession();
            webRTCSession = null;
            closeSession = false;
        }

        private void SetConnectionStatus(WebRTCConnectionStatus status)
        {
            // Connected, Stopped and Connecting only record the status. Any other value, such as
            // Error or Disconnected, is logged and cancels checkConnectionStateCts so the check
            // loop wakes and ends the session.
            webRTCConnectionStatus = status;
            switch (status)
            {
                case WebRTCConnectionStatus.Connected:
                    break;
                case WebRTCConnectionStatus.Stopped:
                    break;
                case WebRTCConnectionStatus.Connecting:
                    break;
                default:
                    webRtcLog.Debug($"connectionStateErrorEvent.Set state {status}");
                    checkConnectionStateCts.Cancel();
                    break;
            }

            // Connected also stops reconnectionTimeout's timer, which StartNewSessionAsync
            // restarted.
            if (status == WebRTCConnectionStatus.Connected)
            {
                // Stop timer
                reconnectionTimeout.StopTimer();
            }
        }

        private async Task StartWebSocketAsync()
        {
            // Allows three attempts, 3 s apart: each failure closes the client, waits and counts
            // down from 3 to 2, 1 and 0, and the third failure still waits its 3 s before
            // rethrowing to StartAsync.
            int socketConnectionAttempts = MaxSocketReconnectAttempts;
            while (!cts.IsCancellationRequested && socketConnectionAttempts > 0)
            {
                try
                {
                    // Clear previous socket client
                    peerToPeerClient = new SignalingServerPeerToPeerClient(webRTCConnectionInfo, webRTCSessionInfo.TargetId, 
                        webRTCSessionInfo.SessionId, webRtcLog);
                    peerToPeerClient.OnInitSession += SignalingServerWebSocket_OnInitSession;
                    peerToPeerClient.OnError += SignalingServerWebSocket_OnError;
                    // Connect to websocket and send request to device
                    await peerToPeerClient.ConnectSessionAsync();

                    break;
                }
                catch (Exception e)
                {
                    webRtcLog.Debug("Socket error " + e.Message);
                    CloseWebSocket();
                    // If StopWebRTC cancels during this delay, it throws, which also ends the
                    // retries.
                    await Task.Delay(TimeSpan.FromMilliseconds(SocketReconnectTimeoutMs), cts.Token);
                    webRtcLog.Debug("Retry socket connect");
                    socketConnectionAttempts--;
                    if (socketConnectionAttempts == 0)
                    {
                        webRtcLog.Debug($"Stop retrying after {MaxSocketReconnectAttempts} attempts");
                        throw;
                    }
                }
            }
        }
        private void CloseWebSocket()
        {
            // Unsubscribing before Disconnect stops events from a discarded client reaching this
            // connection; setting null makes the next round open a fresh socket.
            if (peerToPeerClient != null)
            {
                peerToPeerClient.OnInitSession -= SignalingServerWebSocket_OnInitSession;
                peerToPeerClient.OnError -= SignalingServerWebSocket_OnError;
                peerToPeerClient.Disconnect();
                peerToPeerClient = null;
            }
        }
        private void SignalingServerWebSocket_OnError(object sender, ErrorEventArgs e)
        {
            webRtcLog.Debug($"Signaling server ERROR method: {e.Type} code: {e.Code} message: {e.Reason}");

            // Matches on a substring of the code's text, so any code containing 1202 is ignored.
            if (e.Code.ToString().Contains(ToManyClientsErrorCode))
            {
                // Ignore this error it will be handled when the device closes, and we open a new webrtc connection
                // otherwise flooding with unnecessary errors
                webRtcLog.Debug("Ignore 1202 to many client ");
            }
            else
            {
                // Once Connected, signaling errors leave the peer session alone; before that they
                // set Error, which wakes the check loop.
                if (webRTCConnectionStatus != WebRTCConnectionStatus.Connected)
                {
                    SetConnectionStatus(WebRTCConnectionStatus.Error);
                }
            }
        }

        private void SignalingServerWebSocket_OnInitSession(object sender, InitSessionEventArgs e)
        {
            webRtcLog.Debug($"SignalingServerWebSocket_OnInitSession {webRTCSessionInfo.SessionId}");
            // Runs when the signaling server answers InitSession; the session gets the current
            // signaling client and the received TURN and STUN servers, and its events report state
            // back here.
            webRTCSession = new WebRTCSession(webRTCSessionInfo, peerToPeerClient, e.TurnServers, e.StunServers, webRtcLog, statistics);
            webRTCSession.OnWebRTCClientStateChange += WebRTCSession_OnWebRTCClientStateChange;
            webRTCSession.OnCloseFeed += WebRTCSession_OnCloseFeed;
        }

        private void WebRTCSession_OnCloseFeed(object sender, EventArgs e)
        {
            // Set before the cancel so the woken loop sees it and exits, and CloseSession then
            // logs the active close.
            closeSession = true;
            checkConnectionStateCts.Cancel();
            webRtcLog.Debug("WebRTCSession_OnCloseFeed");
        }

        private void WebRTCSession_OnWebRTCClientStateChange(RTCPeerConnectionState state)
        {
            webRtcLog.Debug($"WebRTC Peer connection state change to {state}.");

            // After StopWebRTC, peer events are ignored; states other than failed, disconnected,
            // closed and connected leave the status as it is.
            if (!cts.IsCancellationRequested)
            {
                if (state == RTCPeerConnectionState.failed)
                {
                    SetConnectionStatus(WebRTCConnectionStatus.Error);
                }
                else if (state == RTCPeerConnectionState.disconnected || state == RTCPeerConnectionState.closed)
                {
                    SetConnectionStatus(WebRTCConnectionStatus.Disconnected);
                }
                else if (state == RTCPeerConnectionState.connected)
                {
                    SetConnectionStatus(WebRTCConnectionStatus.Connected);
                }
            }
        }
       
        /// <summary>
        /// Guarded by disposedValue, so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!disposedValue)
            {
                if (disposing)
                {
                    checkConnectionStateCts.Dispose();
                    cts.Dispose();
                    reconnectionTimeout.Dispose();
                    webRTCSession?.CloseSession();
                    webRTCSession = null;
                    peerToPeerClient?.Disconnect();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
    }
}
