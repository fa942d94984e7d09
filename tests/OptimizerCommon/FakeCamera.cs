/*
 * Serves HTTP on a free loopback port for tests that need a device to talk to. The constructor
 * starts the listener and a background loop that handles one request at a time. Each request is
 * logged, then answered with the Refuse status if set, a 404 for an unregistered path, or the text
 * that path's handler returns. Handlers are registered with On, and Dispose closes the listener,
 * which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Telvonex.Tests.OptimizerCommon
{
    /// <summary>
    /// A camera's HTTP API on 127.0.0.1: answers each path with the handler given for it and
    /// keeps the requests it received.
    /// </summary>
    internal sealed class FakeCamera : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Handlers are keyed by path without its leading slash, e.g. "api/v1/reservation".
        /// </summary>
        private readonly Dictionary<string, Func<string, string>> handlers = new Dictionary<string, Func<string, string>>();

        public FakeCamera()
        {
            // Binding to port 0 lets the system pick a free port. It is released again so
            // HttpListener can take the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            // The serve loop runs in the background, so the constructor returns once the listener
            // is started.
            Task.Run(ServeAsync);
        }

        public int Port { get; }

        public List<string> Requests { get; } = new List<string>();

        /// <summary>Status and WWW-Authenticate header sent instead of the handlers' answers.</summary>
        public (int Status, string Authenticate)? Refuse { get; set; }

        /// <summary>
        /// A later call for the same path replaces the earlier handler.
        /// </summary>
        public void On(string path, Func<string, string> handler) => handlers[path] = handler;

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContextAsync throws once Dispose closes the listener, and the loop ends
                    // there.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var path = context.Request.Url.AbsolutePath.TrimStart('/');
                lock (Requests)
                {
                    // The entry is the method, the path, the query with its '?', a space and the
                    // body, e.g. "GET telvonex-cgi/mediaclip.cgi?action=play&clip=3 " for a GET
                    // with no body. It is locked because tests read the list from other threads.
                    Requests.Add(context.Request.HttpMethod + " " + path + context.Request.Url.Query + " " + body);
                }

                // Refuse is checked after logging, so refused requests still appear in Requests.
                if (Refuse != null)
                {
                    context.Response.StatusCode = Refuse.Value.Status;
                    context.Response.AddHeader("WWW-Authenticate", Refuse.Value.Authenticate);
                    context.Response.Close();
                    continue;
                }

                if (!handlers.TryGetValue(path, out var handler))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }

                // The handler gets the query without its '?' followed directly by the body. Its
                // string goes back UTF-8 encoded with an exact Content-Length.
                var bytes = Encoding.UTF8.GetBytes(handler(context.Request.Url.Query.TrimStart('?') + body));
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
