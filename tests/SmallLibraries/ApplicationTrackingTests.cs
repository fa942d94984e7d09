using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.ApplicationTracking;
using Xunit;

namespace Telvonex.Tests.SmallLibraries
{
    /// <summary>
    /// The tracker is process-wide, so one local ingestion endpoint (a listener on 127.0.0.1 that the
    /// connection string points at) serves all tests.
    /// </summary>
    public class ApplicationTrackingTests
    {
        private static readonly List<string> received = new List<string>();
        private static readonly string connectionString = StartIngestionEndpoint();

        static ApplicationTrackingTests()
        {
            TrackerFactory.Init(new TrackerConfiguration(connectionString), "Tests", "user-1", typeof(ApplicationTrackingTests).Assembly);
            TrackerFactory.DeveloperMode = true; // every item is sent at once
        }

        private static string StartIngestionEndpoint()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    Stream body = context.Request.InputStream;
                    if (context.Request.Headers["Content-Encoding"] == "gzip")
                        body = new GZipStream(body, CompressionMode.Decompress);
                    var text = new StreamReader(body).ReadToEnd();
                    lock (received) received.AddRange(text.Split('\n'));
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return $"InstrumentationKey=11111111-2222-3333-4444-555555555555;IngestionEndpoint=http://127.0.0.1:{port}/";
        }

        private static string WaitFor(string text)
        {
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

        [Fact]
        public void InitSendsEventsErrorsExceptionsAndRequests()
        {
            var tracker = TrackerFactory.Instance;

            tracker.TrackEvent("Recording uploaded", "camera", "cam-7");
            tracker.TrackError("Upload failed", new IOException("disk full"));
            var operation = tracker.StartMeasureOperation("Transfer");
            tracker.StopMeasureOperation(operation);
            Assert.Throws<TrackingException>(() => tracker.TrackException(new InvalidOperationException("crash"), "Service crashed"));

            var trackedEvent = WaitFor("Tests: Recording uploaded");
            Assert.Contains("\"camera\":\"cam-7\"", trackedEvent);
            Assert.Contains("\"ComponentName\":\"Telvonex.Tests\"", trackedEvent);
            Assert.Contains("11111111-2222-3333-4444-555555555555", trackedEvent);
            var error = WaitFor("Tests: Upload failed");
            Assert.Contains("\"IsError\":\"True\"", error);
            Assert.Contains("disk full", error);
            Assert.Contains("\"Description\":\"Service crashed\"", WaitFor("crash"));
            Assert.Contains("RequestData", WaitFor("Tests: Transfer"));
        }

        [Fact]
        public void DisabledTrackerSendsNothing()
        {
            TrackerFactory.Enabled = false;
            try
            {
                TrackerFactory.Instance.TrackEvent("While disabled");
            }
            finally
            {
                TrackerFactory.Enabled = true;
            }
            TrackerFactory.Instance.TrackEvent("After enabling");

            Assert.NotNull(WaitFor("Tests: After enabling"));
            lock (received) Assert.DoesNotContain(received, r => r.Contains("While disabled"));
        }

        [Fact]
        public void TrackReportsAFaultedTask()
        {
            Task.Run(() => throw new TimeoutException("camera did not answer")).Track(TrackerFactory.Instance, "Camera poll");

            var error = WaitFor("Task failed: Camera poll");
            Assert.NotNull(error);
            Assert.Contains("camera did not answer", error);
        }

        [Fact]
        public void ConnectionStringWithoutInstrumentationKeyIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new TrackerConfiguration("IngestionEndpoint=http://127.0.0.1:1/"));
        }

        /// <summary>
        /// The tracker is process-wide, so the tracker with a web proxy is set up in an app domain of
        /// its own. The local relay sends the telemetry on through the proxy (here a listener that
        /// reads the request's first line).
        /// </summary>
        [Fact]
        public async Task WithAWebProxyTelemetryGoesThroughTheRelayAndTheProxy()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var firstLine = Task.Run(() =>
            {
                using (var client = proxy.AcceptTcpClient())
                    return new StreamReader(client.GetStream()).ReadLine();
            });

            var domain = AppDomain.CreateDomain("tracker with web proxy", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("proxy", "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
            domain.DoCallBack(TrackerWithWebProxy.InitAndTrack);

            Assert.Same(firstLine, await Task.WhenAny(firstLine, Task.Delay(10000)));
            Assert.StartsWith("CONNECT ", await firstLine);
            proxy.Stop();
        }
    }

    /// <summary>
    /// Runs in the test's own app domain (apart from ApplicationTrackingTests, whose static constructor
    /// sets up the tracker without proxy).
    /// </summary>
    internal static class TrackerWithWebProxy
    {
        public static void InitAndTrack()
        {
            TrackerFactory.Init(new TrackerConfiguration("InstrumentationKey=11111111-2222-3333-4444-555555555555;IngestionEndpoint=http://127.0.0.1:1/"),
                "Relay", null, null, new WebProxy((string)AppDomain.CurrentDomain.GetData("proxy")));
            TrackerFactory.DeveloperMode = true;
            TrackerFactory.Instance.TrackEvent("Relayed");
        }
    }
}
