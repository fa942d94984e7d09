/*
 * Tests the process-wide application tracker by running scenarios inside separate app domains.
 * Three scenarios share one domain, where a local HTTP listener serves as the ingestion endpoint
 * and collects every telemetry line sent. The proxy test uses a fresh domain, with a raw TCP
 * listener acting as the web proxy. Scenario methods are chosen by name through domain data and
 * reflection, and results are awaited by polling the collected lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.ApplicationTracking;
using Xunit;

namespace Telvonex.Tests.SmallLibraries
{
    /// <summary>
    /// The tracker is process-wide (one per app domain), so these tests set it up in app domains of
    /// their own, leaving the test process's tracker to the tests of its users.
    /// </summary>
    public class ApplicationTrackingTests
    {
        /// <summary>
        /// Created once for all scenario tests, so the tracker that TrackingScenarios initializes
        /// in this domain is set up once and shared.
        /// </summary>
        private static readonly AppDomain trackingDomain = AppDomain.CreateDomain("tracking tests", null, AppDomain.CurrentDomain.SetupInformation);

        private static void RunInTrackingDomain(string scenario)
        {
            // The method name travels as domain data because the callback takes no arguments.
            trackingDomain.SetData("scenario", scenario);
            trackingDomain.DoCallBack(TrackingScenarios.Run);
        }

        [Fact]
        public void InitSendsEventsErrorsExceptionsAndRequests() => RunInTrackingDomain(nameof(TrackingScenarios.InitSendsEventsErrorsExceptionsAndRequests));

        [Fact]
        public void DisabledTrackerSendsNothing() => RunInTrackingDomain(nameof(TrackingScenarios.DisabledTrackerSendsNothing));

        [Fact]
        public void TrackReportsAFaultedTask() => RunInTrackingDomain(nameof(TrackingScenarios.TrackReportsAFaultedTask));

        [Fact]
        public void ConnectionStringWithoutInstrumentationKeyIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new TrackerConfiguration("IngestionEndpoint=http://127.0.0.1:1/"));
        }

        /// <summary>
        /// Init with a web proxy, in an app domain of its own: the local relay sends the telemetry on
        /// through the proxy (here a listener that reads the request's first line) to the configured
        /// ingestion endpoint (not a loopback address, which a web proxy never serves).
        /// </summary>
        [Fact]
        public async Task WithAWebProxyTelemetryGoesThroughTheRelayAndTheProxy()
        {
            // Port 0 lets the listener pick a free port, which is passed to the domain inside the
            // proxy URL.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            // Reads only the first line of the first connection, which is the request line the
            // proxy receives.
            var firstLine = Task.Run(() =>
            {
                using (var client = proxy.AcceptTcpClient())
                    return new StreamReader(client.GetStream()).ReadLine();
            });

            var domain = AppDomain.CreateDomain("tracker with web proxy", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("proxy", "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
            domain.DoCallBack(TrackerWithWebProxy.InitAndTrack);

            // Fails if no request reaches the proxy within 10 seconds.
            Assert.Same(firstLine, await Task.WhenAny(firstLine, Task.Delay(10000)));
            // A proxy receives the absolute URI in its request line: a POST to the configured
            // endpoint with /v2/track appended.
            Assert.StartsWith("POST http://ingestion.invalid/v2/track ", await firstLine);
            proxy.Stop();
        }
    }

    /// <summary>
    /// Runs in the tracking tests' app domain: one local ingestion endpoint (a listener on 127.0.0.1
    /// that the connection string points at) serves all of them.
    /// </summary>
    internal static class TrackingScenarios
    {
        /// <summary>
        /// Collects every line any request body carried. The listener thread and WaitFor share it
        /// under a lock on the list.
        /// </summary>
        private static readonly List<string> received = new List<string>();
        /// <summary>
        /// Static initializers run in textual order and before the static constructor, so received
        /// exists before the listener starts and the connection string is ready for Init.
        /// </summary>
        private static readonly string connectionString = StartIngestionEndpoint();

        static TrackingScenarios()
        {
            // Runs once per app domain, on first use of this class, so all scenarios in that
            // domain share one initialized tracker.
            TrackerFactory.Init(new TrackerConfiguration(connectionString), "Tests", "user-1", typeof(TrackingScenarios).Assembly);
            TrackerFactory.DeveloperMode = true; // every item is sent at once
        }

        public static void Run()
        {
            try
            {
                typeof(TrackingScenarios).GetMethod((string)AppDomain.CurrentDomain.GetData("scenario")).Invoke(null, null);
            }
            catch (TargetInvocationException ex)
            {
                // An exception from the invoked scenario arrives wrapped in
                // TargetInvocationException. Only its message is passed on.
                throw new Exception(ex.InnerException.Message); // xunit's exceptions do not cross app domains
            }
        }

        private static string StartIngestionEndpoint()
        {
            // Binding to port 0 and stopping again yields a port that was free a moment ago, which
            // the HTTP listener then takes.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // A background thread, so it does not keep the process alive. It loops forever,
            // answering every request with 200.
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    Stream body = context.Request.InputStream;
                    if (context.Request.Headers["Content-Encoding"] == "gzip")
                        body = new GZipStream(body, CompressionMode.Decompress);
                    var text = new StreamReader(body).ReadToEnd();
                    // Each line of a body is kept as a separate entry, so WaitFor can match single
                    // telemetry items.
                    lock (received) received.AddRange(text.Split('\n'));
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return $"InstrumentationKey=11111111-2222-3333-4444-555555555555;IngestionEndpoint=http://127.0.0.1:{port}/";
        }

        private static string WaitFor(string text)
        {
            // Checks up to 100 times, 100 ms apart, for about ten seconds, and returns null if
            // nothing matched.
            for (var i = 0; i < 100; i++)
            {
                lock (received)
                {
                    var item = received.FirstOrDefault(r => r.Contains(text));
                    if (item != null) return item;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        public static void InitSendsEventsErrorsExceptionsAndRequests()
        {
            var tracker = TrackerFactory.Instance;

            tracker.TrackEvent("Recording uploaded", "camera", "cam-7");
            tracker.TrackError("Upload failed", new IOException("disk full"));
            var operation = tracker.StartMeasureOperation("Transfer");
            tracker.StopMeasureOperation(operation);
            // TrackException throws TrackingException here, and the item is still sent, as
            // WaitFor("crash") shows.
            Assert.Throws<TrackingException>(() => tracker.TrackException(new InvalidOperationException("crash"), "Service crashed"));

            // Item names arrive prefixed with "Tests: ", the app name given to Init.
            var trackedEvent = WaitFor("Tests: Recording uploaded");
            Assert.Contains("\"camera\":\"cam-7\"", trackedEvent);
            Assert.Contains("\"ComponentName\":\"Telvonex.Tests\"", trackedEvent);
            Assert.Contains("11111111-2222-3333-4444-555555555555", trackedEvent);
            var error = WaitFor("Tests: Upload failed");
            Assert.Contains("\"IsError\":\"True\"", error);
            Assert.Contains("disk full", error);
            Assert.Contains("\"Description\":\"Service crashed\"", WaitFor("crash"));
            // The measured operation is sent as a request item.
            Assert.Contains("RequestData", WaitFor("Tests: Transfer"));
        }

        public static void DisabledTrackerSendsNothing()
        {
            TrackerFactory.Enabled = false;
            try
            {
                TrackerFactory.Instance.TrackEvent("While disabled");
            }
            finally
            {
                // Re-enabled in finally, since the later scenarios in this shared domain need a
                // working tracker.
                TrackerFactory.Enabled = true;
            }
            TrackerFactory.Instance.TrackEvent("After enabling");

            Assert.NotNull(WaitFor("Tests: After enabling"));
            // This is checked only after the later item has arrived.
            lock (received) Assert.DoesNotContain(received, r => r.Contains("While disabled"));
        }

        public static void TrackReportsAFaultedTask()
        {
            // Track reports the task's fault as an error named "Task failed: " followed by the
            // given name, carrying the exception's message.
            Task.Run(() => throw new TimeoutException("camera did not answer")).Track(TrackerFactory.Instance, "Camera poll");

            var error = WaitFor("Task failed: Camera poll");
            Assert.NotNull(error);
            Assert.Contains("camera did not answer", error);
        }
    }

    /// <summary>
    /// Runs in the web proxy test's app domain.
    /// </summary>
    internal static class TrackerWithWebProxy
    {
        public static void InitAndTrack()
        {
            // Init with app name Relay, no user id and no assembly, sending through the web proxy
            // whose URL the test domain was given.
            TrackerFactory.Init(new TrackerConfiguration("InstrumentationKey=11111111-2222-3333-4444-555555555555;IngestionEndpoint=http://ingestion.invalid/"),
                "Relay", null, null, new WebProxy((string)AppDomain.CurrentDomain.GetData("proxy")));
            TrackerFactory.DeveloperMode = true;
            TrackerFactory.Instance.TrackEvent("Relayed");
        }
    }
}
