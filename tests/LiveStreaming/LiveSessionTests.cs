/*
 * Tests that the in-process service carries live-stream and position events from the signaling
 * server to the driver of the wearer's hardware, and what happens when the connection breaks. The
 * one test logs in to the VMS, stores a body-worn camera, adds the wearer's hardware, connects
 * with the server's own public key and waits for the event subscription. It then sends start,
 * position and stop commands and reads the resulting driver events and media frames through that
 * hardware's driver. Stored connection and device files are cleared before the test and again in
 * finally, so other tests in the collection start from a known state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.ItemStore;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.Tests.BodyWornCameraService;
using Telvonex.Tests.OptimizerCommon;
using Telvonex.Tests.RecordingTransferDriver;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data;
using VideoOS.Platform.DriverFramework.Managers;
using VideoOS.Platform.StandIn;
using Xunit;

namespace Telvonex.Tests.LiveStreaming
{
    /// <summary>
    /// The service in the test process, connected to the signaling server stand-in: its events
    /// become driver commands that the VMS stand-in runs on the driver of the camera's hardware.
    /// </summary>
    [Collection(InProcessServiceCollection.Name)]
    public class LiveSessionTests
    {
        private const string Camera = "bwc-live-1";
        private const string Wearer = "wearer-live-1";
        private readonly InProcessService run;

        public LiveSessionTests(InProcessService run)
        {
            this.run = run;
        }

        [Fact]
        public void StreamAndPositionEventsReachTheCamerasDriverSkippingAWearerWithoutHardwareAndABrokenConnectionIsTheLiveConnectionError()
        {
            // Clears any stored signaling connection and device data left by an earlier test,
            // since both would change which connection and devices the service starts with.
            ServiceRun.Forget(SignalingConnectionTests.SignalConnectionFile);
            File.Delete(Constants.DeviceDataFile);
            // The real port is read back from server.Port for every address built below.
            using (var server = new SignalingServerStandIn.SignalingServer(0, SignalingConnectionTests.User, SignalingConnectionTests.Password, ProgramRunner.TempFolder()))
            {
                try
                {
                    run.LogIn();
                    // The wearer is the source (user-centric mode, the default); the camera is the event subject and WebRTC target.
                    new BodyWornDeviceStore().SetItem(Camera, new BodyWornDevice("Camera 1", true));
                    // The wearer's hardware on the recording server, with the recording transfer driver.
                    VmsSite.Current.AddHardware("RecordingServer[" + VmsSite.Current.RecordingServerId.Id + "]", Wearer, VmsSite.DriverPath, Constants.DriverDefaultUser, Constants.DriverDefaultPassword, null);
                    server.AddDevice(Camera);
                    // Passing the server's own public key makes the certificate trusted up front,
                    // so the call should return Success rather than UntrustedCertificate.
                    Assert.Equal(LoginResult.Success, run.Service.ConnectSignalingServer(SignalingConnectionTests.Connection("https://127.0.0.1:" + server.Port, SignalingConnectionTests.Password, server.PublicKey)).Result);
                    // Commands are only sent after the service has subscribed.
                    ServiceRun.Until(() => server.Subscribers == 1, "event subscription");

                    // A wearer without VMS hardware: the events are skipped and the connection stays.
                    server.Run($"start {Camera} session-0 nobody-live Nobody");
                    server.Run($"position {Camera} session-0 55.605 13.003");
                    server.Run($"start {Camera} session-1 {Wearer} Alice");
                    ServiceRun.Until(() => DriverHost.Find("http://" + Wearer + "/") != null, "driver of the wearer's hardware");
                    var driver = DriverHost.Find("http://" + Wearer + "/");
                    var video = Constants.VideoPlayback.ToString();
                    // NextEvent also asserts that the event came from the video playback device.
                    Assert.Equal(Constants.LiveStreamStarted, NextEvent(driver, video));
                    Assert.True(run.Service.IsSignalingServerConnected);
                    // One stream session per playback device; frames are read from each session
                    // below.
                    var videoSession = driver.StreamManager.Create(video, Guid.NewGuid());
                    var audioSession = driver.StreamManager.Create(Constants.AudioPlayback.ToString(), Guid.NewGuid());
                    var metadataSession = driver.StreamManager.Create(Constants.MetadataPlayback.ToString(), Guid.NewGuid());

                    // The first video frame must be a sync frame whose data ends with the IDR
                    // sample; the bytes are compared as hex strings so a mismatch prints readably.
                    var videoFrame = LiveTests.NextFrame(driver, videoSession);
                    Assert.True(Assert.IsType<VideoHeader>(videoFrame.Header).SyncFrame);
                    Assert.EndsWith(BitConverter.ToString(SignalingServerStandIn.MediaSample.Idr), BitConverter.ToString(videoFrame.Data));
                    var audioFrame = LiveTests.NextFrame(driver, audioSession);
                    Assert.Equal(18u, Assert.IsType<AudioHeader>(audioFrame.Header).CodecType);
                    // The first seven bytes of the audio frame come before the sample and are not
                    // compared.
                    Assert.Equal(SignalingServerStandIn.MediaSample.Aac, audioFrame.Data.Skip(7));
                    // The service must have sent its SDP answer to the server for media to flow.
                    Assert.Contains("setSdpAnswer", server.Received);

                    // This position names the live session-1, so it should reach the metadata
                    // stream as navigational data carrying both coordinates.
                    server.Run($"position {Camera} session-1 55.605 13.003");
                    var position = Encoding.UTF8.GetString(LiveTests.NextFrame(driver, metadataSession).Data);
                    Assert.Contains("NavigationalData", position);
                    Assert.Contains("55.605", position);
                    Assert.Contains("13.003", position);

                    // The stop event arrives on the video device as well; the sessions are
                    // destroyed afterwards.
                    server.Run($"stop {Camera} session-1");
                    Assert.Equal(Constants.LiveStreamStopped, NextEvent(driver, video));
                    driver.StreamManager.Destroy(videoSession);
                    driver.StreamManager.Destroy(audioSession);
                    driver.StreamManager.Destroy(metadataSession);

                    // A new listener's callback has none of the Swift errors other tests left, which outrank this one.
                    run.Service.RestartHttpListener();
                    Assert.Null(run.Service.State.ErrorCaption);
                    // Dropping the server connection should flip the connected flag and set the
                    // live connection caption, which was checked to be empty just before.
                    server.Drop();
                    ServiceRun.Until(() => !run.Service.IsSignalingServerConnected, "connection broken");
                    Assert.Equal("Live connection error", run.Service.State.ErrorCaption);
                }
                finally
                {
                    // The connection file exists only if the connect step succeeded, so disconnect
                    // is only attempted then.
                    if (File.Exists(SignalingConnectionTests.SignalConnectionFile))
                    {
                        run.Service.DisconnectSignalingServer();
                    }

                    ServiceRun.Forget(SignalingConnectionTests.SignalConnectionFile);
                    File.Delete(Constants.DeviceDataFile);
                }
            }
        }

        /// <summary>
        /// Polls the driver's event queue up to 100 times with 100 ms pauses, about ten seconds in
        /// all, and returns the first event id after asserting its device; if nothing arrives it
        /// throws TimeoutException.
        /// </summary>
        private static Guid NextEvent(Container driver, string deviceId)
        {
            for (var i = 0; i < 100; i++)
            {
                if (driver.EventManager.TryTakeEvent(out var eventDevice, out var eventId))
                {
                    Assert.Equal(deviceId, eventDevice);
                    return eventId;
                }

                System.Threading.Thread.Sleep(100);
            }

            throw new TimeoutException("No driver event");
        }
    }
}
