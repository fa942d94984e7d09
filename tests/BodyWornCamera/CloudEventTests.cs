/*
 * Builds signaling-server notifications as JSON and runs them through the event-method and
 * event-type parsers and ProcessCloudEventDataService. Which cameras count comes from the enabled
 * flags saved through BodyWornDeviceStore. The test deletes Constants.DeviceDataFile before and
 * after the run, so only its own devices exist. A second test points the event client at a port
 * where nothing listens and expects a NoContact state.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Telvonex.BodyWornCamera.Network;
using Telvonex.BodyWornCamera.WebRTC;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.SignalingServerState;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.ItemStore;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.EventCloudData;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Send;
using Xunit;

namespace Telvonex.Tests.BodyWornCamera
{
    /// <summary>
    /// Notifications of the signaling server's event stream, read as the event client reads them.
    /// </summary>
    public class CloudEventTests
    {
        [Fact]
        public void StreamEventsOfEnabledCamerasBecomeLiveStreamEventsWithTheirSession()
        {
            // Starts from an empty device file so that only cam1 (enabled) and cam2 (disabled)
            // exist; later assertions rely on that split.
            File.Delete(Constants.DeviceDataFile);
            try
            {
                new BodyWornDeviceStore().SetItem("cam1", new BodyWornDevice("Camera 1", true));
                new BodyWornDeviceStore().SetItem("cam2", new BodyWornDevice("Camera 2", false));
                // The subscription request must use events:configure and name the stream.started
                // type.
                var subscription = JObject.Parse(JsonConvert.SerializeObject(new ConfigureCloudEvents()));
                Assert.Equal("events:configure", (string)subscription["method"]);
                Assert.Contains("com.telvonex.bodyworn.stream.started", subscription.ToString());

                var started = Notify("target", "cam1", "com.telvonex.bodyworn.stream.started", new { sessionId = "s1", bearerId = "u1", bearerName = "Alice" });
                Assert.Equal(EventMethod.Notify, new EventMethodParserService().Parse(started));
                Assert.Equal(EventType.StreamStarted, new EventTypeParserService().Parse(started));

                var events = new ProcessCloudEventDataService();
                // EventOf strips the envelope. The resulting event maps to StreamStart, with
                // Subject set to the camera id and BearerId taken from data.
                Assert.True(events.TryGetEventData(EventOf(started), out var start));
                Assert.Equal(LiveStreamEventType.StreamStart, start.EventType);
                Assert.Equal("cam1", start.Subject);
                Assert.Equal("u1", start.BearerId);

                // Peer events carry no session: the one of the running stream is used.
                Assert.True(events.TryGetEventData(EventOf(Notify("target", "cam1", "com.telvonex.webrtc.peer.disconnected", null)), out var disconnected));
                Assert.Equal(LiveStreamEventType.PeerDisconnected, disconnected.EventType);
                Assert.Equal("s1", disconnected.SessionId);
                Assert.Equal("Alice", disconnected.BearerName);

                Assert.True(events.TryGetEventData(EventOf(Notify("target", "cam1", "com.telvonex.bodyworn.stream.stopped", new { sessionId = "s1" })), out var stop));
                Assert.Equal(LiveStreamEventType.StreamStop, stop.EventType);
                // Once session s1 has stopped, a peer event for cam1 gives no data.
                Assert.False(events.TryGetEventData(EventOf(Notify("target", "cam1", "com.telvonex.webrtc.peer.connected", null)), out _));

                // cam2 is disabled, so its stream start is dropped.
                Assert.False(events.TryGetEventData(EventOf(Notify("target", "cam2", "com.telvonex.bodyworn.stream.started", new { sessionId = "s2" })), out _));
                // An event whose source is "user" rather than "target" is dropped even for the
                // enabled cam1.
                Assert.False(events.TryGetEventData(EventOf(Notify("user", "cam1", "com.telvonex.bodyworn.stream.started", new { sessionId = "s3" })), out _));

                // Positioning data carries latitude and longitude, which come back as Lat and Lon.
                var position = Notify("target", "cam1", "com.telvonex.bodyworn.positioning", new { sessionId = "s4", time = "2024-05-01T12:00:00Z", latitude = 55.6, longitude = 13.0 });
                Assert.Equal(EventType.Positioning, new EventTypeParserService().Parse(position));
                Assert.True(events.TryGetEventData(EventOf(position), out var located));
                Assert.Equal(55.6, located.Lat);
                Assert.Equal(13.0, located.Lon);
            }
            finally
            {
                File.Delete(Constants.DeviceDataFile);
            }
        }

        [Fact]
        public void EventClientReportsNoContactWhenTheSignalingServerDoesNotAnswer()
        {
            // The service waits for the first state the client reports before it answers the manager.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Binds port 0 to obtain a free port, then stops listening, so the client's connection
            // attempt finds nothing there.
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // TrySetResult keeps only the first reported state; later reports are ignored.
            var state = new TaskCompletionSource<SignalingServerConnectionInfo>();
            using (var client = new SignalingServerEventClient(new WebRTCConnectionInfo("127.0.0.1", port, new NetworkCredential("user", "pw"), CertificateValidationMode.AllowHost)))
            {
                client.OnEventClientState += (sender, e) => state.TrySetResult(e.SignalingServerConnectionInfo);
                client.Start();
                // Fails the test if no state arrives within 20 seconds.
                Assert.True(state.Task.Wait(20000));
                client.Stop();
            }

            Assert.Equal(SignalingServerStatus.NoContact, state.Task.Result.Status);
            File.Delete(Constants.DeviceDataFile);
        }

        private static string Notify(string source, string subject, string type, object data)
        {
            // The cloud event is serialized to a string and embedded as the string field "event".
            // The message is JSON within JSON, and EventOf unwraps only the outer layer.
            var cloudEvent = JsonConvert.SerializeObject(new { id = "e1", source, subject, type, data });
            // The envelope gives events:notify as the method and uses the event type as the topic.
            return JsonConvert.SerializeObject(new
            {
                apiVersion = "1.0",
                method = "events:notify",
                @params = new { notification = new { topic = type, message = new { data = new { @event = cloudEvent } } } },
            });
        }

        private static string EventOf(string message)
        {
            return JsonConvert.DeserializeObject<ReceiveNotifyCloudEvents>(message).Params.Notification.Message.Data.Event;
        }
    }
}
