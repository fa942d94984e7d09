/*
 * Connects to the signaling server over a TcpClient wrapped in an SslStream, performs the HTTP
 * websocket upgrade by hand, then wraps the same stream in a framework WebSocket. ConnectAsync
 * must succeed before SendMessage or SendMessageAsync is called, because both use the socket field
 * it sets. Failures are classified from the exception chain as TrustFailure, AccessDenied,
 * NoContact or Error, and are reported only through the state event; only cancellation is thrown.
 * After connecting, a background loop joins frames into text messages until the socket closes,
 * then reports NoContact unless Dispose began the shutdown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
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
    /// event, and messages are sent one at a time in call order. The upgrade request is made here
    /// over TLS (Basic credentials, the certificate judged by CertificateValidationService), since
    /// Mono's ClientWebSocket sends no credentials and asks no certificate callback.
    /// </summary>
    public class WebSocketClient : IDisposable
    {
        /// <summary>
        /// Used for the read buffer and for the wrapper's send, receive and internal buffers; a
        /// frame larger than 16 KiB arrives in several ReceiveAsync results, which the receive loop
        /// joins.
        /// </summary>
        private const int ReceiveBufferSize = 16 * 1024;

        private readonly WebRTCConnectionInfo connectionInfo;
        private readonly WebRtcLog webRtcLog;
        /// <summary>
        /// One TCP connection per instance: the field is readonly and created here, and both the
        /// cancellation registration and Dispose close it.
        /// </summary>
        private readonly TcpClient tcpClient = new TcpClient();
        private System.Net.WebSockets.WebSocket socket;
        /// <summary>
        /// Shared by the receive loop and every send, so Dispose aborts both; it is never reset.
        /// </summary>
        private readonly CancellationTokenSource receiveCts = new CancellationTokenSource();
        /// <summary>
        /// Allows one SendAsync at a time, since a WebSocket accepts only one outstanding send.
        /// </summary>
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private bool disposed;

        public WebSocketClient(WebRTCConnectionInfo connectionInfo, WebRtcLog webRtcLog)
        {
            this.connectionInfo = connectionInfo;
            this.webRtcLog = webRtcLog;
        }

        public event EventHandler<SignalingServerStateEventArgs> OnSignalingServerState;

        public event EventHandler<SocketMessageEventArgs> OnMessageEvent;

        /// <summary>
        /// False before a successful ConnectAsync, because socket is still null, and after the
        /// server or Dispose closes it.
        /// </summary>
        public bool IsConnected => socket?.State == WebSocketState.Open;

        /// <summary>
        /// Opens the socket; the outcome is reported through OnSignalingServerState.
        /// </summary>
        public async Task ConnectAsync(string pathAndQuery, CancellationToken ct)
        {
            var host = connectionInfo.SignalingServerAddress;
            var uri = new Uri($"wss://{host}:{connectionInfo.SignalingServerPort}{pathAndQuery}");
            // Registered before any TLS handshake, so that the SslStream callback finds a policy
            // for this host.
            CertificateValidationService.Instance.AddHostValidationPolicy(host, connectionInfo.SecurityMode, connectionInfo.AllowedPublicKey);
            // The service reads the host from the request whose certificate it judges.
            var request = WebRequest.CreateHttp(new Uri($"https://{host}:{connectionInfo.SignalingServerPort}/"));

            try
            {
                // Closing the TcpClient is how cancellation aborts the connect, handshake and
                // upgrade awaits; the registration is disposed once the socket is built, so
                // cancelling ct later no longer closes the connection.
                using (ct.Register(() => tcpClient.Close()))
                {
                    await tcpClient.ConnectAsync(host, connectionInfo.SignalingServerPort);
                    var ssl = new SslStream(tcpClient.GetStream(), false,
                        (sender, certificate, chain, errors) => CertificateValidationService.Instance.Callback(request, certificate, chain, errors));
                    // When the callback rejects the certificate this throws
                    // AuthenticationException, which GetFailure reports as TrustFailure.
                    await ssl.AuthenticateAsClientAsync(host);
                    // Must finish first, because the wrapper expects the stream to be positioned
                    // just past the HTTP response headers.
                    await UpgradeAsync(ssl, uri);
                    // Wraps the upgraded TLS stream with no subprotocol, a 30-second keep-alive
                    // interval and masking keys that are not forced to zero.
                    socket = System.Net.WebSockets.WebSocket.CreateClientWebSocket(ssl, null, ReceiveBufferSize, ReceiveBufferSize,
                        TimeSpan.FromSeconds(30), false, System.Net.WebSockets.WebSocket.CreateClientBuffer(ReceiveBufferSize, ReceiveBufferSize));
                }
            }
            catch (Exception) when (ct.IsCancellationRequested)
            {
                // Any exception raised because closing the TcpClient broke a pending await becomes
                // a cancellation, so callers see cancellation instead of a NoContact state.
                throw new OperationCanceledException(ct);
            }
            catch (Exception ex)
            {
                webRtcLog.Debug($"Websocket connect to {uri} failed: {ex.Message}");
                // The failure is reported, not thrown; callers learn of it only through
                // OnSignalingServerState.
                RaiseState(GetFailure(ex, host));
                return;
            }

            webRtcLog.Debug($"Websocket connected to {uri}");
            RaiseState(new SignalingServerConnectionInfo(SignalingServerStatus.Connected));
            // Not awaited: the loop runs in the background, and ConnectAsync returns once
            // Connected has been raised.
            ReceiveAsync().ContinueWith(t => webRtcLog.Debug("Websocket receive ended"), TaskScheduler.Default);
        }

        public void SendMessage(string message)
        {
            // Does not wait for the send; a faulted send is logged and otherwise dropped.
            SendMessageAsync(message).ContinueWith(
                t => webRtcLog.Error("Websocket send failed", t.Exception.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        public async Task SendMessageAsync(string message)
        {
            // Held for the whole SendAsync and released in finally, so a failed send does not
            // block later ones.
            await sendLock.WaitAsync();
            try
            {
                var bytes = Encoding.UTF8.GetBytes(message);
                // Using receiveCts.Token means Dispose also aborts a send in progress.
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

            // Set before anything is closed, so the receive loop sees it when it ends and neither
            // logs the failure nor raises NoContact.
            disposed = true;
            receiveCts.Cancel();
            try
            {
                if (socket?.State == WebSocketState.Open)
                {
                    // Waits at most two seconds; a timeout is ignored and the socket is disposed
                    // anyway.
                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(TimeSpan.FromSeconds(2));
                }
            }
            catch (Exception ex)
            {
                webRtcLog.Debug("Websocket close failed: " + ex.Message);
            }

            socket?.Dispose();
            // Closing the TcpClient also closes the network stream beneath the SslStream.
            tcpClient.Close();
        }

        /// <summary>
        /// The HTTP upgrade to a websocket; a 401 or 403 answer is a WebException with that
        /// response's status.
        /// </summary>
        private async Task UpgradeAsync(Stream stream, Uri uri)
        {
            // The 16 bytes of a new Guid, Base64-encoded into a 24-character handshake key.
            var key = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            var credential = connectionInfo.NetworkCredential;
            var header = new StringBuilder()
                .Append($"GET {uri.PathAndQuery} HTTP/1.1\r\nHost: {uri.Host}:{uri.Port}\r\n")
                .Append($"Connection: Upgrade\r\nUpgrade: websocket\r\nSec-WebSocket-Version: 13\r\nSec-WebSocket-Key: {key}\r\n");
            if (credential != null)
            {
                // Basic credentials are user:password in UTF-8, Base64-encoded; e.g. user "a" with
                // password "b" gives "YTpi".
                var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
                header.Append($"Authorization: Basic {basic}\r\n");
            }

            // The empty line ends the request headers.
            var bytes = Encoding.ASCII.GetBytes(header.Append("\r\n").ToString());
            await stream.WriteAsync(bytes, 0, bytes.Length);

            var response = new StringBuilder();
            var one = new byte[1];
            // Reads one byte at a time so nothing past the blank line is consumed, because the
            // bytes after it are websocket frames that the wrapper reads next. Each byte is taken
            // as a char, which suits ASCII headers.
            while (!response.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                if (await stream.ReadAsync(one, 0, 1) <= 0)
                {
                    throw new IOException("The signaling server closed the connection during the upgrade");
                }

                response.Append((char)one[0]);
            }

            // With empty entries removed, lines[0] is the status line; e.g. "HTTP/1.1 101
            // Switching Protocols" gives status 101.
            var lines = response.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var status = int.Parse(lines[0].Split(' ')[1]);
            // The WebException carries no Response, so IsAccessDenied matches it through the "401"
            // or "403" in its message.
            if (status == 401 || status == 403)
            {
                throw new WebException(lines[0], WebExceptionStatus.ProtocolError);
            }

            // The server must return the Base64 SHA-1 of the key joined with the handshake's fixed
            // suffix. "Sec-WebSocket-Accept:" is 21 characters long, so Substring(21) is the
            // header's value.
            var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            // Any other status, e.g. 200 or 404, or a wrong accept value, throws NotAWebSocket,
            // which GetFailure reports as NoContact.
            if (status != 101 || !lines.Any(line => line.StartsWith("Sec-WebSocket-Accept:", StringComparison.OrdinalIgnoreCase) && line.Substring(21).Trim() == accept))
            {
                throw new WebSocketException(WebSocketError.NotAWebSocket, lines[0]);
            }
        }

        private static bool IsTrustFailure(Exception ex)
        {
            // Walks the whole InnerException chain, because the certificate failure may be wrapped
            // in other exceptions.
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
                // Matches a WebException whose response is 401 or 403, or any exception in the
                // chain whose message contains "401" or "403".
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
            // Checked first, so that a rejected certificate is not reported as AccessDenied or
            // NoContact.
            if (IsTrustFailure(ex))
            {
                CertificateInfo certificateInfo = null;
                try
                {
                    // Gets the certificate the server presented, so the TrustFailure state can
                    // carry it.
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

            // The remaining network and handshake exceptions give NoContact. Anything else gives
            // Error, e.g. the FormatException that int.Parse throws on a malformed status line.
            return new SignalingServerConnectionInfo(ex is WebSocketException || ex is WebException || ex is IOException || ex is SocketException
                ? SignalingServerStatus.NoContact : SignalingServerStatus.Error);
        }

        private async Task ReceiveAsync()
        {
            var buffer = new byte[ReceiveBufferSize];
            var message = new MemoryStream();
            try
            {
                // Ends when a close frame arrives or the socket leaves Open, e.g. after Dispose
                // aborts it.
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), receiveCts.Token);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    // Fragments are appended until EndOfMessage; e.g. a 40 KiB message arrives as
                    // 16, 16 and 8 KiB and is raised once.
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        var text = Encoding.UTF8.GetString(message.ToArray());
                        // Empties the stream for the next message without allocating a new one.
                        message.SetLength(0);
                        // Runs on the receive loop, so a handler that blocks delays every later
                        // receive.
                        OnMessageEvent?.Invoke(this, new SocketMessageEventArgs(text));
                    }
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                // After Dispose the failure is expected, because the cancellation caused it, so it
                // is not logged.
                if (!disposed)
                {
                    webRtcLog.Debug("Websocket receive failed: " + ex.Message);
                }
            }

            // Every end of the loop that Dispose did not start, whether a server close or an
            // error, is reported as NoContact.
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
