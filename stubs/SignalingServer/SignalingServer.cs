// Stand-in for the body-worn system's signaling server (the camera system's server, not on these machines).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SignalingServerStandIn
{
    /// <summary>
    /// The signaling server on the loopback: websockets over TLS (a self-signed certificate for
    /// 127.0.0.1 made with openssl) for one user and password (Basic, else 401).
    /// <c>/vapix/ws-data-stream?sources=events</c> is the event stream: after an
    /// <c>events:configure</c> subscription the client gets the cloud events (stream started,
    /// stopped, resumed, peer connected, disconnected, positioning) of the cameras it was told
    /// about, as <c>events:notify</c> notifications. <c>/vapix/ws-data-stream?sources=webrtc</c> is
    /// the peer-to-peer signaling: hello, initSession for a known camera (else an error), the
    /// camera's SDP offer, the viewer's SDP answer, ICE candidates both ways; then the camera's
    /// peer sends its sample over RTP.
    /// </summary>
    public sealed class SignalingServer : IDisposable
    {
        public const string EventsPath = "/vapix/ws-data-stream?sources=events";
        public const string SignalingPath = "/vapix/ws-data-stream?sources=webrtc";

        private readonly TcpListener listener;
        private readonly X509Certificate2 certificate;
        private readonly string user;
        private readonly string password;
        private readonly HashSet<string> devices = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<WebSocketConnection> subscribers = new List<WebSocketConnection>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly Dictionary<string, JObject> bearers = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, CameraPeer> cameras = new Dictionary<string, CameraPeer>(StringComparer.OrdinalIgnoreCase);

        public SignalingServer(int port, string user, string password, string folder)
        {
            this.user = user;
            this.password = password;
            Directory.CreateDirectory(folder);
            CertificateFile = Path.Combine(folder, "cert.pem");
            certificate = LoopbackTls.CreateCertificate(folder, "/CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1");
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(() => LoopbackTls.AcceptAsync(listener, Serve));
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>The certificate's public key, as the certificate information gives it.</summary>
        public string PublicKey => certificate.GetPublicKeyString();

        public string CertificateFile { get; }

        /// <summary>The time the camera's sender reports give its first frame.</summary>
        public DateTime MediaTime { get; } = DateTime.UtcNow;

        /// <summary>The requests the clients sent, by their method (or type).</summary>
        public List<string> Received { get; } = new List<string>();

        public int Subscribers
        {
            get { lock (subscribers) { return subscribers.Count; } }
        }

        public event Action<string> Log;

        /// <summary>A camera (its serial number, the event subject and the WebRTC target) the server serves.</summary>
        public void AddDevice(string deviceId)
        {
            lock (devices)
            {
                devices.Add(deviceId);
            }
        }

        /// <summary>
        /// One command: <c>device ID</c>, <c>start ID SESSION [BEARERID [BEARERNAME]]</c>,
        /// <c>stop ID SESSION</c>, <c>resume ID SESSION</c>, <c>connected ID</c>,
        /// <c>disconnected ID</c>, <c>position ID SESSION LATITUDE LONGITUDE</c>, <c>drop</c> (closes
        /// every client connection). Returns false for an unknown command.
        /// </summary>
        public bool Run(string command)
        {
            var words = command.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string Word(int i) => words.Length > i ? words[i] : null;
            switch (Word(0))
            {
                case "device":
                    AddDevice(Word(1));
                    return true;
                case "start":
                    lock (bearers)
                    {
                        bearers[Word(1)] = new JObject { ["bearerId"] = Word(3), ["bearerName"] = Word(4) };
                    }

                    Notify("com.telvonex.bodyworn.stream.started", Word(1), new JObject { ["sessionId"] = Word(2), ["bearerId"] = Word(3), ["bearerName"] = Word(4) });
                    return true;
                case "stop":
                    EndSession(Word(1));
                    Notify("com.telvonex.bodyworn.stream.stopped", Word(1), WithBearer(Word(1), new JObject { ["sessionId"] = Word(2) }));
                    return true;
                case "resume":
                    Notify("com.telvonex.bodyworn.stream.resumed", Word(1), WithBearer(Word(1), new JObject { ["sessionId"] = Word(2) }));
                    return true;
                case "connected":
                    Notify("com.telvonex.webrtc.peer.connected", Word(1), null);
                    return true;
                case "disconnected":
                    Notify("com.telvonex.webrtc.peer.disconnected", Word(1), null);
                    return true;
                case "position":
                    Notify("com.telvonex.bodyworn.positioning", Word(1), WithBearer(Word(1), new JObject
                    {
                        ["sessionId"] = Word(2),
                        ["time"] = DateTime.UtcNow.ToString("o"),
                        ["latitude"] = double.Parse(Word(3), System.Globalization.CultureInfo.InvariantCulture),
                        ["longitude"] = double.Parse(Word(4), System.Globalization.CultureInfo.InvariantCulture)
                    }));
                    return true;
                case "drop":
                    Drop();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The session's data with the camera's wearer, as the stream's start named it.</summary>
        private JObject WithBearer(string deviceId, JObject data)
        {
            lock (bearers)
            {
                if (deviceId != null && bearers.TryGetValue(deviceId, out var bearer))
                {
                    data.Merge(bearer);
                }
            }

            return data;
        }

        /// <summary>Sends a cloud event about a known camera to every subscribed event stream.</summary>
        public void Notify(string type, string subject, JObject data)
        {
            lock (devices)
            {
                if (!devices.Contains(subject))
                {
                    Log?.Invoke("Unknown device " + subject);
                    return;
                }
            }

            var cloudEvent = new JObject { ["id"] = Guid.NewGuid().ToString(), ["source"] = "target", ["subject"] = subject, ["type"] = type, ["data"] = data };
            var notification = new JObject
            {
                ["apiVersion"] = "1.0",
                ["method"] = "events:notify",
                ["params"] = new JObject
                {
                    ["notification"] = new JObject
                    {
                        ["topic"] = type,
                        ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        ["message"] = new JObject { ["data"] = new JObject { ["event"] = cloudEvent.ToString(Formatting.None) } }
                    }
                }
            };
            List<WebSocketConnection> targets;
            lock (subscribers)
            {
                targets = subscribers.ToList();
            }

            foreach (var subscriber in targets)
            {
                try
                {
                    subscriber.Send(notification);
                }
                catch (IOException)
                {
                }
            }

            Log?.Invoke($"{type} {subject} to {targets.Count} subscriber(s)");
        }

        /// <summary>Closes every client connection (the server stays up).</summary>
        public void Drop()
        {
            lock (clients)
            {
                clients.ForEach(client => client.Close());
                clients.Clear();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            Drop();
            lock (cameras)
            {
                cameras.Values.ToList().ForEach(camera => camera.Dispose());
                cameras.Clear();
            }
        }

        /// <summary>The camera's peer stops sending (its stream stopped, or a new session replaces it).</summary>
        private void EndSession(string deviceId)
        {
            lock (cameras)
            {
                if (deviceId != null && cameras.TryGetValue(deviceId, out var camera))
                {
                    camera.Dispose();
                    cameras.Remove(deviceId);
                }
            }
        }

        private void Serve(TcpClient client)
        {
            lock (clients)
            {
                clients.Add(client);
            }

            WebSocketConnection socket = null;
            CameraPeer camera = null;
            // The camera's peer outlives the signaling socket: the media flows on until the stream stops.
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                    var (path, headers) = WebSocketConnection.ReadRequest(ssl);
                    if (!IsAuthorized(headers))
                    {
                        Log?.Invoke("Refused " + path + ": credentials");
                        WebSocketConnection.Answer(ssl, "401 Unauthorized", "WWW-Authenticate: Basic realm=\"signaling\"\r\n");
                        return;
                    }

                    // The upgrade is granted on the Sec-WebSocket-Key header alone, whereas RFC
                    // 6455 has a server also check the Upgrade, Connection and
                    // Sec-WebSocket-Version headers before answering 101.
                    if ((path != EventsPath && path != SignalingPath) || !headers.TryGetValue("sec-websocket-key", out var key))
                    {
                        WebSocketConnection.Answer(ssl, "404 Not Found");
                        return;
                    }

                    socket = new WebSocketConnection(ssl);
                    socket.Accept(key);
                    Log?.Invoke("Connected " + path);
                    for (var message = socket.Read(); message != null; message = socket.Read())
                    {
                        var request = JObject.Parse(message);
                        if (path == EventsPath)
                        {
                            HandleEvents(socket, request);
                        }
                        else
                        {
                            camera = HandleSignaling(socket, request, camera);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is System.Security.Authentication.AuthenticationException || ex is JsonException)
            {
                Log?.Invoke("Connection ended: " + ex.Message);
            }
            finally
            {
                lock (subscribers)
                {
                    subscribers.Remove(socket);
                }

                lock (clients)
                {
                    clients.Remove(client);
                }
            }
        }

        private bool IsAuthorized(Dictionary<string, string> headers)
        {
            if (!headers.TryGetValue("authorization", out var value) || !value.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(value.Substring(6).Trim()));
            return pair == user + ":" + password;
        }

        private void Record(string method)
        {
            lock (Received)
            {
                Received.Add(method);
            }

            Log?.Invoke("Received " + method);
        }

        private void HandleEvents(WebSocketConnection socket, JObject request)
        {
            var method = (string)request["method"];
            Record(method);
            if (method == "events:configure")
            {
                socket.Send(new JObject { ["apiVersion"] = request["apiVersion"] ?? "1.0", ["method"] = method, ["data"] = new JObject() });
                lock (subscribers)
                {
                    subscribers.Add(socket);
                }
            }
        }

        private CameraPeer HandleSignaling(WebSocketConnection socket, JObject request, CameraPeer camera)
        {
            var method = (string)request["data"]?["method"] ?? (string)request["type"];
            Record(method);
            var targetId = (string)request["targetId"];
            switch (method)
            {
                case "hello":
                    socket.Send(new JObject { ["type"] = "hello", ["id"] = Guid.NewGuid().ToString(), ["correlationId"] = request["correlationId"] });
                    break;
                case "initSession":
                    bool known;
                    lock (devices)
                    {
                        known = targetId != null && devices.Contains(targetId);
                    }

                    if (!known)
                    {
                        socket.Send(new JObject { ["type"] = "error", ["code"] = "404", ["reason"] = "Unknown target " + targetId, ["correlationId"] = request["correlationId"] });
                        break;
                    }

                    EndSession(targetId);
                    camera = new CameraPeer(socket, targetId, MediaTime);
                    lock (cameras)
                    {
                        cameras[targetId] = camera;
                    }

                    camera.InitSession(request);
                    break;
                case "setSdpAnswer":
                    camera?.SetAnswer((string)request["data"]["params"]["sdp"]);
                    break;
                case "addIceCandidate":
                    camera?.AddIceCandidate((JObject)request["data"]["params"]);
                    break;
            }

            return camera;
        }
    }
}
