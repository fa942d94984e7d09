/*
 * Builds the stream address from the server's authority, the API version and the session id. It
 * connects a ClientWebSocket with the given credentials and then sends each frame as one complete
 * binary message. Certificate checking is widened only while ConnectAsync runs: a callback is
 * added to the process-wide ServicePointManager before connecting and removed afterwards, whether
 * connecting succeeds or fails. StartStreamingAsync must complete before SendAudioFrameAsync,
 * because ClientWebSocket only sends on an open socket.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService
{
    /// <summary>
    /// Streams audio frames of an audio session ("WS" type) to the audio server over a secure web
    /// socket. The server certificate is accepted when it is valid or carries the known public key,
    /// as for the server's HTTP API.
    /// </summary>
    internal class WsAudioStreamClient : IAudioStreamingClient
    {
        private readonly Uri streamUri;
        private readonly NetworkCredential networkCredential;
        private readonly string publicKey;
        private readonly ClientWebSocket webSocket = new ClientWebSocket();

        public WsAudioStreamClient(Uri address, string apiVersion, NetworkCredential networkCredential, string publicKey, string sessionId)
        {
            streamUri = new Uri($"wss://{address.Authority}/api/v{apiVersion}/audioSessions/{sessionId}/stream");
            this.networkCredential = networkCredential;
            this.publicKey = publicKey;
        }

        public async Task StartStreamingAsync(CancellationToken ct = default)
        {
            webSocket.Options.Credentials = networkCredential;
            // The callback is static and shared by every connection in the process, which is why
            // the finally block removes it.
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
            try
            {
                await webSocket.ConnectAsync(streamUri, ct);
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
            }
        }

        public Task SendAudioFrameAsync(byte[] data, CancellationToken ct = default)
        {
            return webSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, ct);
        }

        public void Dispose()
        {
            if (webSocket.State == WebSocketState.Open)
            {
                // Sends a close frame only when the socket is open, and waits at most two seconds
                // so Dispose does not block for long.
                webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(TimeSpan.FromSeconds(2));
            }

            webSocket.Dispose();
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Requests from other authorities, and senders that are not an HttpWebRequest, get
            // only the normal result. For this stream's authority, a certificate with policy
            // errors still passes when its public key string equals the configured key.
            return !(sender is HttpWebRequest request && request.RequestUri.Authority == streamUri.Authority)
                ? errors == SslPolicyErrors.None
                : errors == SslPolicyErrors.None || certificate.GetPublicKeyString() == publicKey;
        }
    }
}
