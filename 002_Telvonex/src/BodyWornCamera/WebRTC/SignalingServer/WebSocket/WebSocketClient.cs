using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.BodyWornCamera.Network;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.SignalingServerState;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.Events;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket
{
    /// <summary>
    /// A websocket to the signaling server (wss://address:port/path) that signs in with the
    /// configured credentials and checks the server certificate by the configured policy. It
    /// reports Connected once the socket is open, and the reason when it fails or closes
    /// (NoContact, AccessDenied, TrustFailure, Error); each received text message is raised as an
    /// event, and messages are sent one at a time in call order.
    /// </summary>
    public class WebSocketClient : IDisposable
    {
        private const int ReceiveBufferSize = 16 * 1024;

        private readonly WebRTCConnectionInfo connectionInfo;
        private readonly WebRtcLog webRtcLog;
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly CancellationTokenSource receiveCts = new CancellationTokenSource();
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private bool disposed;

        public WebSocketClient(WebRTCConnectionInfo connectionInfo, WebRtcLog webRtcLog)
        {
            this.connectionInfo = connectionInfo;
            this.webRtcLog = webRtcLog;
        }

        public event EventHandler<SignalingServerStateEventArgs> OnSignalingServerState;

        public event EventHandler<SocketMessageEventArgs> OnMessageEvent;

        public bool IsConnected => socket.State == WebSocketState.Open;

        /// <summary>
        /// Opens the socket; the outcome is reported through OnSignalingServerState.
        /// </summary>
        public async Task ConnectAsync(string pathAndQuery, CancellationToken ct)
        {
            var host = connectionInfo.SignalingServerAddress;
            var uri = new Uri($"wss://{host}:{connectionInfo.SignalingServerPort}{pathAndQuery}");
            CertificateValidationService.Instance.AddHostValidationPolicy(host, connectionInfo.SecurityMode, connectionInfo.AllowedPublicKey);
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationService.Instance.Callback;
            socket.Options.Credentials = connectionInfo.NetworkCredential;

            try
            {
                await socket.ConnectAsync(uri, ct);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                webRtcLog.Debug($"Websocket connect to {uri} failed: {ex.Message}");
                RaiseState(GetFailure(ex, host));
                return;
            }

            webRtcLog.Debug($"Websocket connected to {uri}");
            RaiseState(new SignalingServerConnectionInfo(SignalingServerStatus.Connected));
            ReceiveAsync().ContinueWith(t => webRtcLog.Debug("Websocket receive ended"), TaskScheduler.Default);
        }

        public void SendMessage(string message)
        {
            SendMessageAsync(message).ContinueWith(
                t => webRtcLog.Error("Websocket send failed", t.Exception.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        public async Task SendMessageAsync(string message)
        {
            await sendLock.WaitAsync();
            try
            {
                var bytes = Encoding.UTF8.GetBytes(message);
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, receiveCts.Token);
            }
            finally
            {
                sendLock.Release();
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            receiveCts.Cancel();
            try
            {
                if (socket.State == WebSocketState.Open)
                {
                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(TimeSpan.FromSeconds(2));
                }
            }
            catch (Exception ex)
            {
                webRtcLog.Debug("Websocket close failed: " + ex.Message);
            }

            socket.Dispose();
        }

        private static bool IsTrustFailure(Exception ex)
        {
            for (var inner = ex; inner != null; inner = inner.InnerException)
            {
                if ((inner is WebException web && web.Status == WebExceptionStatus.TrustFailure)
                    || inner is System.Security.Authentication.AuthenticationException)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsAccessDenied(Exception ex)
        {
            for (var inner = ex; inner != null; inner = inner.InnerException)
            {
                if ((inner is WebException web && web.Response is HttpWebResponse response
                        && (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden))
                    || inner.Message.Contains("401") || inner.Message.Contains("403"))
                {
                    return true;
                }
            }

            return false;
        }

        private static SignalingServerConnectionInfo GetFailure(Exception ex, string host)
        {
            if (IsTrustFailure(ex))
            {
                CertificateInfo certificateInfo = null;
                try
                {
                    certificateInfo = CertificateValidationService.Instance.GetCurrentServerCertificateInfo(host);
                }
                catch (InvalidOperationException)
                {
                    // The server presented no certificate that was seen.
                }

                return new SignalingServerConnectionInfo(SignalingServerStatus.TrustFailure, certificateInfo);
            }

            if (IsAccessDenied(ex))
            {
                return new SignalingServerConnectionInfo(SignalingServerStatus.AccessDenied);
            }

            return new SignalingServerConnectionInfo(ex is WebSocketException || ex is WebException || ex is IOException
                ? SignalingServerStatus.NoContact : SignalingServerStatus.Error);
        }

        private async Task ReceiveAsync()
        {
            var buffer = new byte[ReceiveBufferSize];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), receiveCts.Token);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        var text = Encoding.UTF8.GetString(message.ToArray());
                        message.SetLength(0);
                        OnMessageEvent?.Invoke(this, new SocketMessageEventArgs(text));
                    }
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                if (!disposed)
                {
                    webRtcLog.Debug("Websocket receive failed: " + ex.Message);
                }
            }

            if (!disposed)
            {
                RaiseState(new SignalingServerConnectionInfo(SignalingServerStatus.NoContact));
            }
        }

        private void RaiseState(SignalingServerConnectionInfo info)
        {
            OnSignalingServerState?.Invoke(this, new SignalingServerStateEventArgs(info));
        }
    }
}
