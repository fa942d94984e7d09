/*
 * Local HTTP relay that receives telemetry POSTs on a localhost port and forwards each body to
 * DestinationUrl through WebProxy. The constructor picks the port. Start runs an accept loop on
 * the thread pool and hands each request to its own work item. Stop ends the loop and waits for it
 * to signal before closing the listener. The factory sets DestinationUrl and WebProxy before
 * Start, then points the channel at EndPoint.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.ApplicationTracking
{
    class TelemetryProxy
    {
        // The channel's endpoint as configured, before the relay took its place.
        public string DestinationUrl { get; set; }

        private HttpListener listener = new HttpListener();
        /// <summary>
        /// Set by the accept loop once it exits; Stop waits on it so the listener is not closed
        /// while the loop is still running.
        /// </summary>
        private AutoResetEvent stoppedListening = new AutoResetEvent(false);

        public TelemetryProxy()
        {
            // Takes the first port in the range 40000 to 40010, both inclusive, that no active TCP
            // listener holds; with 40000 and 40001 taken, EndPoint uses port 40002.
            EndPoint = String.Format("http://localhost:{0}/", FindAvailablePort(40000, 40010));
            listener.Prefixes.Add(EndPoint);
        }

        public string EndPoint { get; private set; }

        public IWebProxy WebProxy { get; set; }

        #region Start/Stop

        public void Start()
        {
            listener.Start();

            ThreadPool.QueueUserWorkItem((o) =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        // GetContext blocks until a request arrives; each request is then handled
                        // on its own pool work item so the loop can go back to accepting the next
                        // one.
                        ThreadPool.QueueUserWorkItem((c) =>
                        {
                            var context = c as HttpListenerContext;

                            try
                            {
                                var request = context.Request;

                                if (request.HttpMethod == "POST")
                                {
                                    var authRequest = CreateWebRequest(request);

                                    using (var requestStream = authRequest.GetRequestStream())
                                    {
                                        request.InputStream.CopyTo(requestStream);
                                        requestStream.Close();
                                    }

                                    using (var response = (HttpWebResponse)authRequest.GetResponse())
                                    {
                                        var _ = new StreamReader(response.GetResponseStream()).ReadToEnd();
                                    }
                                }
                                else
                                {
                                    // A request that is not a POST is rejected through the catch
                                    // below, which logs it like any failed forward.
                                    throw new NotImplementedException(string.Format("Method not supported: {0}", request.HttpMethod));
                                }
                            }
                            catch (Exception ex)
                            {
                                var webEx = ex as WebException;
                                // An error response from upstream is closed so its connection is
                                // released.
                                if (webEx != null && webEx.Response != null)
                                    webEx.Response.Close();
                                Log.Error("Failed to send application telemetry data", ex);
                            }
                            finally
                            {
                                // Runs on success and on failure, so the local client always gets
                                // an empty response, whatever happened upstream.
                                context.Response.OutputStream.Close();
                            }
                        }, listener.GetContext());
                    }
                    catch 
                    {
                        // Request was aborted, most likely because app has been closed
                    }
                }

                stoppedListening.Set();
            });
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
                // listener.Stop makes the blocked GetContext throw, which ends the loop; waiting
                // here keeps Close from running while the loop is still active.
                stoppedListening.WaitOne();
            }

            listener.Close();
        }

        #endregion

        private int FindAvailablePort(int start, int end)
        {
            var ipEndPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            if (ipEndPoints == null)
                throw new Exception("Failed to get end-points");

            int port = start;
            while (port <= end)
            {
                if (!ipEndPoints.Any(e => e.Port == port))
                    return port;

                port++;
            }

            throw new Exception(string.Format("No available ports found ({0} -> {1})", start, end));
        }

        private HttpWebRequest CreateWebRequest(HttpListenerRequest sourceRequest)
        {
            var request = WebRequest.Create(DestinationUrl) as HttpWebRequest;
            request.Proxy = WebProxy;

            request.UserAgent = "Telvonex.ApplicationTracking.TelemetryProxy";

            request.AllowAutoRedirect = false;
            request.KeepAlive = sourceRequest.KeepAlive;
            request.Method = sourceRequest.HttpMethod;
            request.ContentType = sourceRequest.ContentType;
            request.ContentLength = sourceRequest.ContentLength64;

            // Setup the headers
            for (int i = 0; i < sourceRequest.Headers.Count; ++i)
            {
                // Restricted headers such as Content-Type and Content-Length cannot be added to
                // the collection, so they are set through the properties above. For a header with
                // several values, only the first is forwarded.
                if (!WebHeaderCollection.IsRestricted(sourceRequest.Headers.Keys[i]))
                    request.Headers.Add(sourceRequest.Headers.Keys[i], sourceRequest.Headers.GetValues(i)[0]);
            }

            var cookieContainer = new CookieContainer();
            // Incoming cookies are scoped to the destination URI so the container sends them
            // upstream.
            cookieContainer.Add(new Uri(DestinationUrl), sourceRequest.Cookies);
            request.CookieContainer = cookieContainer;

            request.Timeout = 20000;

            return request;
        }
    }
}
