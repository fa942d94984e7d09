/*
 * Exercises the driver's live path. A live session command, answered by a local signaling server
 * on a free port, starts a media session whose video and audio frames come out of the host's
 * stream sessions. A live metadata command puts one item on the metadata stream. Each test
 * instance connects its own driver container for one source name and gets its own temp folder;
 * Dispose removes both. The container's event manager confirms that the live stream started and
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using RecordingTransferDriver.DriverFramework;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.DriverCommands;
using Telvonex.BodyWornCamera.Network;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data;
using VideoOS.Platform.DriverFramework.Managers;
using SignalingServerStandIn;
using Xunit;

namespace Telvonex.Tests.RecordingTransferDriver
{
    /// <summary>The host's live streams of a source, started and fed by the two driver commands.</summary>
    public class LiveTests : IDisposable
    {
        private const string Source = "drvtestlive";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "drvlive-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The URI's host is the source name: the signaling server registers it as a device, and
        /// the metadata command targets it.
        /// </summary>
        private readonly Container container = new RecordingTransferDriverDefinition().Connect(new Uri("http://" + Source + "/"), Constants.DriverDefaultUser, null, new List<HardwareSetting>());

        public LiveTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            container.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LiveSessionCommandStartsWebRtcWhoseFramesReachTheStreamSessions()
        {
            // Port 0 gives the server a free port, which is read back as camera.Port for the start
            // command.
            using (var camera = new SignalingServer(0, "operator", "token", folder))
            {
                camera.AddDevice(Source);
                var video = Constants.VideoPlayback.ToString();
                var videoSession = container.StreamManager.Create(video, Guid.NewGuid());
                var audioSession = container.StreamManager.Create(Constants.AudioPlayback.ToString(), Guid.NewGuid());
                var sessionId = Guid.NewGuid().ToString();

                // The command answers with its own id followed by a fixed text. The video device
                // id is the one the command is sent for.
                Assert.Equal(DriverCommandDefinitionId.LiveSessionId + " - Received live session driver command", container.CommandManager.Execute(DriverCommandDefinitionId.LiveSessionId, video, Xml(new LiveSessionData
                {
                    LiveSessionType = LiveSessionType.Start,
                    ServerAddress = "127.0.0.1",
                    ServerPort = camera.Port,
                    User = "operator",
                    Password = "token",
                    LiveTargetId = Source,
                    LiveSessionId = sessionId,
                    SecurityMode = CertificateValidationMode.AllowHost
                })));
                Assert.Equal(Constants.LiveStreamStarted, NextEvent(video));

                var videoFrame = NextFrame(container, videoSession);
                var videoHeader = Assert.IsType<VideoHeader>(videoFrame.Header);
                Assert.True(videoHeader.SyncFrame);
                Assert.Equal(10u, videoHeader.CodecType);
                // The frame's timestamp must lie within 2 ms of the media time the server sent.
                Assert.Equal(camera.MediaTime, videoHeader.TimestampFrame, TimeSpan.FromMilliseconds(2));
                var startCode = new byte[] { 0, 0, 0, 1 };
                // The sync frame arrives as one Annex B buffer: SPS, PPS and the IDR slice, each
                // behind a four-byte start code.
                Assert.Equal(startCode.Concat(MediaSample.Sps).Concat(startCode).Concat(MediaSample.Pps).Concat(startCode).Concat(MediaSample.Idr), videoFrame.Data);

                var audioFrame = NextFrame(container, audioSession);
                var audioHeader = Assert.IsType<AudioHeader>(audioFrame.Header);
                Assert.Equal(18u, audioHeader.CodecType);
                Assert.Equal(48000, audioHeader.Frequency);
                Assert.Equal(2, audioHeader.ChannelCount);
                // Each audio frame carries a 7-byte ADTS header ahead of the raw AAC data,
                // starting with the bytes 0xFF 0xF1.
                Assert.Equal(MediaSample.Aac, audioFrame.Data.Skip(7));
                Assert.Equal(new byte[] { 0xFF, 0xF1 }, audioFrame.Data.Take(2));
                // Checks that the driver answered the server's offer through setSdpAnswer.
                Assert.Contains("setSdpAnswer", camera.Received);

                // Stopping needs only the session id given at start, not the server details.
                container.CommandManager.Execute(DriverCommandDefinitionId.LiveSessionId, video, Xml(new LiveSessionData { LiveSessionType = LiveSessionType.Stop, LiveSessionId = sessionId, SecurityMode = CertificateValidationMode.AllowHost }));
                Assert.Equal(Constants.LiveStreamStopped, NextEvent(video));
                container.StreamManager.Destroy(videoSession);
                container.StreamManager.Destroy(audioSession);
            }
        }

        [Fact]
        public void LiveMetadataCommandReachesTheMetadataStream()
        {
            var metadata = Constants.MetadataPlayback.ToString();
            var session = container.StreamManager.Create(metadata, Guid.NewGuid());
            var time = new DateTime(2026, 5, 1, 12, 0, 0, 250, DateTimeKind.Utc);

            container.CommandManager.Execute(DriverCommandDefinitionId.LiveMetadataId, metadata, Xml(new LiveMetadata { Data = "<gps lat=\"55.6\"/>", UtcTimeString = time.ToString("o"), TargetId = Source }));
            var frame = container.StreamManager.GetLiveFrame(session, TimeSpan.FromMilliseconds(10));

            Assert.Equal(StreamLiveStatus.ok, frame.Status);
            // The header time is the UTC time parsed from the round-trip ("o") string, exact to
            // the millisecond.
            Assert.Equal(time, Assert.IsType<MetadataHeader>(frame.Header).Timestamp);
            Assert.Equal("<gps lat=\"55.6\"/>", Encoding.UTF8.GetString(frame.Data));
            // Each item is handed out once, so a second read within 10 ms finds no data.
            Assert.Equal(StreamLiveStatus.NoData, container.StreamManager.GetLiveFrame(session, TimeSpan.FromMilliseconds(10)).Status);

            // A command without its XML is refused as the driver's command error.
            Assert.Throws<ApplicationException>(() => container.CommandManager.Execute(DriverCommandDefinitionId.LiveMetadataId, metadata, string.Empty));
        }

        /// <summary>
        /// Takes one pending event and requires it to belong to deviceId; the test fails if no
        /// event is pending.
        /// </summary>
        private Guid NextEvent(string deviceId)
        {
            Assert.True(container.EventManager.TryTakeEvent(out var eventDevice, out var eventId));
            Assert.Equal(deviceId, eventDevice);
            return eventId;
        }

        /// <summary>The session's next live frame, waited for up to 20 seconds.</summary>
        internal static GetLiveFrameResult NextFrame(Container container, Guid session)
        {
            // Any status other than ok is retried, for up to 20 tries of up to one second each.
            for (var i = 0; i < 20; i++)
            {
                var frame = container.StreamManager.GetLiveFrame(session, TimeSpan.FromSeconds(1));
                if (frame.Status == StreamLiveStatus.ok)
                {
                    return frame;
                }
            }

            throw new TimeoutException("No live frame");
        }

        /// <summary>
        /// Serializes with the static type T into an XML string, the form the driver commands take
        /// as their argument.
        /// </summary>
        private static string Xml<T>(T data)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, data);
            return writer.ToString();
        }
    }
}
