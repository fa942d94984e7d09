/*
 * Serves HTTPS on a loopback port chosen by the system, one request per TLS connection. Each
 * accepted client goes to Serve, which completes a TLS 1.2 handshake with the server's own
 * certificate and parses the request line, headers and a Content-Length body. It checks the Basic
 * Authorization header against the expected credentials and writes a JSON response with
 * Connection: close. Only requests that pass the credential check are logged and reach the
 * handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using SignalingServerStandIn;

namespace Telvonex.Tests.OptimizerCommon
{
    /// <summary>
    /// A small HTTPS server on 127.0.0.1 with a self-signed certificate; it asks for Basic
    /// credentials, then answers each request with the handler's status and body.
    /// </summary>
    internal sealed class LocalHttpsServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Gets the method, path and body, and returns the status and body to send.
        /// </summary>
        private readonly Func<string, string, string, (int Status, string Body)> handler;
        private readonly string expectedAuthorization;

        public LocalHttpsServer(string user, string password, Func<string, string, string, (int Status, string Body)> handler)
        {
            this.handler = handler;
            // Basic credentials are "user:password" in UTF-8, Base64 encoded, and the received
            // header must equal this string exactly.
            expectedAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            // The certificate subject is CN=audio.test, which the client tests read back.
            Certificate = LoopbackTls.CreateCertificate(ProgramRunner.TempFolder(), "/CN=audio.test");

            listener.Start();
            // Accepting runs in the background, and each client connection is passed to Serve.
            Task.Run(() => LoopbackTls.AcceptAsync(listener, Serve));
        }

        public X509Certificate2 Certificate { get; }

        /// <summary>
        /// Built from the listener's bound port, which the constructor has already fixed by
        /// starting the listener.
        /// </summary>
        public Uri Address => new Uri("https://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");

        public List<string> Requests { get; } = new List<string>();

        public void Dispose() => listener.Stop();

        private void Serve(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream()))
            {
                try
                {
                    // No client certificate is requested, only TLS 1.2 is offered, and revocation
                    // is not checked.
                    ssl.AuthenticateAsServer(Certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                    var reader = new StreamReader(ssl, Encoding.ASCII);
                    var requestLine = reader.ReadLine();
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                        var colon = line.IndexOf(':');
                        // Each header is split at its first colon. Names are matched
                        // case-insensitively through the dictionary's comparer.
                        headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
                    }

                    var body = string.Empty;
                    if (headers.TryGetValue("Content-Length", out var length))
                    {
                        // Content-Length counts bytes, and the ASCII reader yields one char per
                        // byte, so reading that many chars takes exactly the body.
                        var buffer = new char[int.Parse(length)];
                        reader.ReadBlock(buffer, 0, buffer.Length);
                        body = new string(buffer);
                    }

                    var parts = requestLine.Split(' ');
                    (int Status, string Body) response;
                    // A missing Authorization header gives 401, which carries the Basic challenge
                    // so a client can retry with credentials. A wrong header gives 403.
                    if (!headers.TryGetValue("Authorization", out var authorization))
                    {
                        response = (401, string.Empty);
                    }
                    else if (authorization != expectedAuthorization)
                    {
                        response = (403, string.Empty);
                    }
                    else
                    {
                        lock (Requests)
                        {
                            // Logged as the method and path, plus a space and the body when there
                            // is one.
                            Requests.Add(parts[0] + " " + parts[1] + (body.Length > 0 ? " " + body : string.Empty));
                        }

                        response = handler(parts[0], parts[1], body);
                    }

                    var bytes = Encoding.UTF8.GetBytes(response.Body ?? string.Empty);
                    // The reason phrase is the HttpStatusCode enum name, e.g. status 404 gives
                    // "HTTP/1.1 404 NotFound".
                    var head = $"HTTP/1.1 {response.Status} {(HttpStatusCode)response.Status}\r\nContent-Type: application/json\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n"
                        + (response.Status == 401 ? "WWW-Authenticate: Basic realm=\"audio\"\r\n" : string.Empty) + "\r\n";
                    var headBytes = Encoding.ASCII.GetBytes(head);
                    ssl.Write(headBytes, 0, headBytes.Length);
                    ssl.Write(bytes, 0, bytes.Length);
                    ssl.Flush();
                }
                catch (Exception)
                {
                    // The client gave up on the connection (e.g. it refused the certificate).
                }
            }
        }
    }
}
