using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SIPSorcery.Net;
using SIPSorceryMedia.Abstractions;

namespace Telvonex.Tests.RecordingTransferDriver
{
    /// <summary>
    /// The signaling server's websocket (wss on 127.0.0.1, a self-signed certificate) with one
    /// camera behind it: on initSession it answers with the session and the camera's SDP offer; on
    /// the SDP answer the camera's peer sends one H.264 key frame and one AAC frame over loopback
    /// RTP, each with an RTCP sender report.
    /// </summary>
    internal sealed class SignalingCamera : IDisposable
    {
        public const int VideoPayloadType = 96;
        public const int AudioPayloadType = 98;
        public static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1f };
        public static readonly byte[] Pps = { 0x68, 0xce, 0x3c, 0x80 };
        public static readonly byte[] Idr = { 0x65, 1, 2, 3, 4, 5, 6, 7, 8 };
        public static readonly byte[] Aac = { 0x21, 0x10, 0x05, 0x50 };

        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 certificate;
        private readonly RTCPeerConnection camera = new RTCPeerConnection(new RTCConfiguration(), 0);
        private readonly string targetId;
        private readonly string trustFile;

        public SignalingCamera(string targetId, string folder)
        {
            this.targetId = targetId;
            certificate = CreateCertificate(folder);
            trustFile = TrustedCopy(folder);
            camera.addTrack(new MediaStreamTrack(new VideoFormat(VideoCodecsEnum.H264, VideoPayloadType, 90000, "packetization-mode=1"), MediaStreamStatusEnum.SendOnly));
            camera.addTrack(new MediaStreamTrack(new AudioFormat(AudioPayloadType, "MPEG4-GENERIC", 48000, 2, "mode=AAC-hbr"), MediaStreamStatusEnum.SendOnly));
            listener.Start();
            Task.Run(ServeAsync);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>The requests the driver's side sent, by their method (or type).</summary>
        public List<string> Received { get; } = new List<string>();

        /// <summary>The time the sender reports give the media.</summary>
        public DateTime MediaTime { get; } = DateTime.UtcNow;

        public void Dispose()
        {
            listener.Stop();
            camera.close();
            File.Delete(trustFile);
        }

        /// <summary>
        /// The certificate is trusted as the signaling server's while the camera runs: a copy in
        /// the user's trust folder of Mono's TLS (named by the subject hash, as openssl names it).
        /// </summary>
        private static string TrustedCopy(string folder)
        {
            var trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            var hash = Openssl($"x509 -subject_hash -noout -in \"{folder}/cert.pem\"").Trim();
            var file = Path.Combine(trust, hash + ".0");
            File.Copy(Path.Combine(folder, "cert.pem"), file, true);
            return file;
        }

        private static X509Certificate2 CreateCertificate(string folder)
        {
            Openssl($"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 -keyout \"{folder}/key.pem\" -out \"{folder}/cert.pem\"");
            Openssl($"pkcs12 -export -inkey \"{folder}/key.pem\" -in \"{folder}/cert.pem\" -out \"{folder}/server.pfx\" -passout pass:pw -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            return new X509Certificate2(Path.Combine(folder, "server.pfx"), "pw", X509KeyStorageFlags.Exportable);
        }

        private static string Openssl(string arguments)
        {
            using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true }))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output.Result;
            }
        }

        private async Task ServeAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream()))
            {
                try
                {
                    ssl.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                    var key = ReadHandshake(ssl);
                    var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                    ssl.Write(response, 0, response.Length);
                    for (var message = ReadMessage(ssl); message != null; message = ReadMessage(ssl))
                    {
                        Handle(ssl, JObject.Parse(message));
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private void Handle(Stream socket, JObject message)
        {
            var method = (string)message["data"]?["method"] ?? (string)message["type"];
            lock (Received)
            {
                Received.Add(method);
            }

            if (method == "initSession")
            {
                Send(socket, new JObject { ["type"] = "initSession", ["targetId"] = targetId, ["correlationId"] = message["correlationId"], ["turnServers"] = new JArray(), ["stunServers"] = new JArray() });
                var offer = camera.createOffer(null);
                camera.setLocalDescription(offer);
                Send(socket, new JObject
                {
                    ["type"] = "signaling",
                    ["targetId"] = targetId,
                    ["correlationId"] = Guid.NewGuid().ToString(),
                    ["data"] = new JObject
                    {
                        ["apiVersion"] = "1.0",
                        ["type"] = "request",
                        ["method"] = "setSdpOffer",
                        ["sessionId"] = message["data"]?["sessionId"],
                        ["context"] = "camera",
                        ["params"] = new JObject { ["type"] = "offer", ["sdp"] = offer.sdp }
                    }
                });
            }
            else if (method == "setSdpAnswer")
            {
                camera.setRemoteDescription(new RTCSessionDescriptionInit { type = RTCSdpType.answer, sdp = (string)message["data"]["params"]["sdp"] });
                SendMedia();
            }
        }

        private void SendMedia()
        {
            const uint frameTime = 900000;
            camera.SendRtpRaw(SDPMediaTypesEnum.video, Sps, frameTime, 0, VideoPayloadType, 1);
            camera.SendRtpRaw(SDPMediaTypesEnum.video, Pps, frameTime, 0, VideoPayloadType, 2);
            camera.SendRtpRaw(SDPMediaTypesEnum.video, Idr, frameTime, 1, VideoPayloadType, 3);
            camera.SendRtcpReport(SDPMediaTypesEnum.video, new RTCPCompoundPacket(new RTCPSenderReport(camera.VideoStream.LocalTrack.Ssrc, ToNtp(MediaTime), frameTime, 3, 100)));
            camera.SendRtpRaw(SDPMediaTypesEnum.audio, new byte[] { 0x00, 0x10, 0x00, 0x20 }.Concat(Aac).ToArray(), 48000, 1, AudioPayloadType, 1);
            camera.SendRtcpReport(SDPMediaTypesEnum.audio, new RTCPCompoundPacket(new RTCPSenderReport(camera.AudioStream.LocalTrack.Ssrc, ToNtp(MediaTime), 48000, 1, 8)));
        }

        private static ulong ToNtp(DateTime utc)
        {
            var ticks = (utc - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
            var seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
            var fraction = (ulong)((ticks % TimeSpan.TicksPerSecond) * (1L << 32) / TimeSpan.TicksPerSecond);
            return (seconds << 32) | fraction;
        }

        private static string ReadHandshake(Stream stream)
        {
            var header = new StringBuilder();
            while (!header.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("Handshake cut short");
                }

                header.Append((char)b);
            }

            return header.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None)
                .First(line => line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                .Substring("Sec-WebSocket-Key:".Length).Trim();
        }

        /// <summary>The next text message from the client (masked frames), or null when it closes.</summary>
        private static string ReadMessage(Stream stream)
        {
            var message = new MemoryStream();
            while (true)
            {
                var head = ReadExactly(stream, 2);
                var opcode = head[0] & 0x0F;
                long length = head[1] & 0x7F;
                if (length == 126)
                {
                    var ext = ReadExactly(stream, 2);
                    length = (ext[0] << 8) | ext[1];
                }
                else if (length == 127)
                {
                    length = ReadExactly(stream, 8).Aggregate(0L, (value, b) => (value << 8) | b);
                }

                var mask = (head[1] & 0x80) != 0 ? ReadExactly(stream, 4) : new byte[4];
                var payload = ReadExactly(stream, (int)length);
                for (var i = 0; i < payload.Length; i++)
                {
                    payload[i] ^= mask[i % 4];
                }

                if (opcode == 8)
                {
                    return null;
                }

                if (opcode == 0 || opcode == 1)
                {
                    message.Write(payload, 0, payload.Length);
                    if ((head[0] & 0x80) != 0)
                    {
                        return Encoding.UTF8.GetString(message.ToArray());
                    }
                }
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("Connection closed");
                }

                read += n;
            }

            return buffer;
        }

        private static void Send(Stream stream, JObject message)
        {
            var payload = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
            var frame = new MemoryStream();
            frame.WriteByte(0x81);
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }

            frame.Write(payload, 0, payload.Length);
            lock (stream)
            {
                stream.Write(frame.ToArray(), 0, (int)frame.Length);
            }
        }
    }
}
