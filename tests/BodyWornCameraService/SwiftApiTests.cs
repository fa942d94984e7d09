/*
 * Exercises the Swift-style API that the body-worn camera system calls, against the service
 * running inside the test process through the InProcessService collection and the
 * RecordingJobsService fixture. Tests change the system mode and secret in the saved settings and
 * restart the listener to apply them. They then send requests through SwiftClient and check the
 * user and device stores, the hardware and camera groups on the VMS, and the service state's error
 * caption. Each test instance gets its own id suffix, and Dispose returns the settings to user
 * mode without a secret.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using Newtonsoft.Json.Linq;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.ItemStore;
using Telvonex.BodyWornCamera.Recording;
using Telvonex.BodyWornCamera.Service;
using Telvonex.BodyWornCameraService.Service;
using Telvonex.OptimizerCommon.Administration;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;
using Xunit;

namespace Telvonex.Tests.BodyWornCameraService
{
    /// <summary>
    /// Authentication, users, devices, the camera check, the capabilities and the service state,
    /// from the camera system's requests to the in-process service's local listener.
    /// </summary>
    [Collection(InProcessServiceCollection.Name)]
    public class SwiftApiTests : IClassFixture<RecordingJobsService>, IDisposable
    {
        /// <summary>
        /// One fixture instance serves all of this class's tests, so its token and state carry from
        /// test to test.
        /// </summary>
        private readonly RecordingJobsService service;
        /// <summary>Ends this test's user, device and recording ids: the stores and the VMS outlive the test.</summary>
        private readonly string runId = "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// xUnit builds a new instance for each test, so Start runs before every test and runId
        /// changes each time.
        /// </summary>
        public SwiftApiTests(InProcessService run, RecordingJobsService service)
        {
            this.service = service;
            service.Start(run);
        }

        /// <summary>The user mode and no secret again, the errors gone; the recordings and hardware the test added go.</summary>
        public void Dispose()
        {
            // SetSettings also restarts the listener and authenticates again, so the next test
            // starts from user mode with no secret.
            SetSettings(SystemMode.UserCentric, null);
            var recordings = new LocalRecordingDataStore(Constants.RecordingDataDirectory);
            // A recording belongs to this test when its string form ends with the test's suffix.
            foreach (var recording in recordings.GetAllRecordings().Where(r => r.ToString().EndsWith(runId)))
            {
                recordings.DeleteRecording(recording);
            }

            // The trailing slash is trimmed so that the suffix is the address's last characters.
            foreach (var hardware in RecordingServer.HardwareFolder.Hardwares.Where(h => h.Address.TrimEnd('/').EndsWith(runId)))
            {
                RecordingServer.HardwareFolder.DeleteHardware(hardware.Path);
            }
        }

        /// <summary>The mode and the secret (protected as the service reads it); the listener restarts to take them.</summary>
        private void SetSettings(SystemMode mode, string secret)
        {
            // The protector type is found by name in the service's assembly, so the secret is
            // encrypted exactly as the service decrypts it.
            var protector = typeof(MainService).Assembly.GetType("Telvonex.OptimizerCommon.Util.StringProtector");
            var settingsService = new SystemSettingsService();
            var settings = settingsService.Load();
            settings.SystemMode = mode;
            // A null secret stores no encrypted secret at all.
            settings.EncSystemSecret = secret == null ? null : (byte[])protector.GetMethod("Protect").Invoke(Activator.CreateInstance(protector, new object[] { false }), new object[] { secret });
            settingsService.Save(settings);
            // The listener reads the settings only when it starts, so it is restarted, and
            // SwiftClient then authenticates again before the next request.
            service.Run.Service.RestartHttpListener();
            SwiftClient.Authenticate();
        }

        /// <summary>
        /// Single throws unless the site has exactly one recording server.
        /// </summary>
        private static RecordingServer RecordingServer => new ManagementServer(EnvironmentManager.Instance.MasterSite).RecordingServerFolder.RecordingServers.Single();

        /// <summary>The hardware that the service added for a source: its address names the source.</summary>
        private static Hardware HardwareOf(string sourceId) =>
            RecordingServer.HardwareFolder.Hardwares.SingleOrDefault(h => new Uri(h.Address).Host == sourceId.ToLowerInvariant());

        /// <summary>
        /// Single throws when no group has that name; the result holds the names of the group's
        /// cameras.
        /// </summary>
        private static string[] GroupMembers(string groupName) =>
            new ManagementServer(EnvironmentManager.Instance.MasterSite).CameraGroupFolder.CameraGroups
                .Single(g => g.Name == groupName).CameraFolder.Cameras.Select(c => c.Name).ToArray();

        /// <summary>
        /// Both success and error answers carry a JSON body, so the body is parsed either way.
        /// </summary>
        private static (HttpStatusCode Status, JObject Body) Authenticate(string secret)
        {
            var answer = SwiftClient.Authenticate(secret);
            return (answer.Status, JObject.Parse(answer.Body));
        }

        /// <summary>
        /// With no JSON body the request goes out as is; either way only the status and the body's
        /// Message field are returned.
        /// </summary>
        private static (HttpStatusCode, string) Answer(string method, string path, object json = null)
        {
            var answer = json == null ? SwiftClient.Send(method, SwiftClient.Api + path) : SwiftClient.Json(method, path, json);
            return (answer.Status, (string)JObject.Parse(answer.Body)["Message"]);
        }

        [Fact]
        public void TheSystemSecretGivesATokenAWrongOneIsRefusedAndAVmsErrorMeansNotReady()
        {
            // Once a secret is set, authentication has to present it.
            SetSettings(SystemMode.UserCentric, "secret");

            var answer = Authenticate("secret");
            Assert.Equal(HttpStatusCode.OK, answer.Status);
            Assert.Equal(16, ((string)answer.Body["Token"]).Length);
            Assert.Equal(Constants.BodyWornApiPath, (string)answer.Body["ApiPath"]);

            Assert.Equal(HttpStatusCode.Unauthorized, Authenticate("wrong").Status);

            // Once the recording server stops responding the service is not ready, and even the
            // right secret gets a server error.
            RecordingServerResponds(false);
            try
            {
                answer = Authenticate("secret");
                Assert.Equal(HttpStatusCode.InternalServerError, answer.Status);
                Assert.StartsWith("Content destination not ready.", (string)answer.Body["Message"]);
            }
            finally
            {
                // The responding state is restored even when an assert fails, so later tests find
                // the service ready.
                RecordingServerResponds(true);
            }
        }

        [Fact]
        public void AUserGetsHardwareInTheUserCameraGroupAndAnUpdateChangesIt()
        {
            var user = "u17" + runId;
            // The name is sent escaped and has to be stored and shown unescaped.
            Assert.Equal((HttpStatusCode.Created, $"Success: Added hardware for user: Jane Doe ({user})"), Answer("PUT", "users/" + user, new { UserName = "Jane%20Doe", IsActive = true }));

            Assert.True(new BodyWornUserStore().FindItem(user, out var stored));
            Assert.Equal(("Jane Doe", true), (stored.Name, stored.IsEnabled));
            var hardware = HardwareOf(user);
            Assert.Equal("Jane Doe (Body worn user camera)", hardware.Name);
            Assert.True(hardware.Enabled);
            // The hardware's camera is named after the hardware plus " - Camera 1" and sits in the
            // user camera group.
            Assert.Contains("Jane Doe (Body worn user camera) - Camera 1", GroupMembers(Constants.DefaultDriverUserCameraGroupName));

            // The same PUT on an existing user updates the user, and IsActive false disables the
            // hardware.
            Assert.Equal((HttpStatusCode.Created, $"Success: Updated hardware for user: Jane Roe ({user})"), Answer("PUT", "users/" + user, new { UserName = "Jane Roe", IsActive = false }));
            Assert.Equal("Jane Roe (Body worn user camera)", HardwareOf(user).Name);
            Assert.False(HardwareOf(user).Enabled);

            // A camera has no hardware of its own in this mode.
            Assert.Equal((HttpStatusCode.Created, "Success: Device Management - OK"), Answer("PUT", "devices/BWC-0017" + runId, new { UserName = "Spare", IsActive = true }));
            // The device is stored even though no hardware is made for it.
            Assert.True(new BodyWornDeviceStore().FindItem("BWC-0017" + runId, out _));
            Assert.Null(HardwareOf("BWC-0017" + runId));
        }

        [Fact]
        public void InDeviceModeACameraGetsHardwareInTheCameraGroupAndAUserNone()
        {
            // The mode only applies after SetSettings restarts the listener; Dispose returns it to
            // user mode.
            SetSettings(SystemMode.DeviceCentric, null);
            var device = "BWC-0042" + runId;

            Assert.Equal((HttpStatusCode.Created, $"Success: Added hardware for device: Front door ({device})"), Answer("PUT", "devices/" + device, new { UserName = "Front%20door", IsActive = true }));

            Assert.True(new BodyWornDeviceStore().FindItem(device, out var stored));
            Assert.Equal(("Front door", true), (stored.Name, stored.IsEnabled));
            // In device mode the hardware name is the given name followed by the device id in
            // parentheses.
            Assert.Equal($"Front door ({device})", HardwareOf(device).Name);
            Assert.Contains($"Front door ({device}) - Camera 1", GroupMembers(Constants.DefaultDriverCameraGroupName));

            // In this mode a user is stored but gets no hardware.
            Assert.Equal((HttpStatusCode.Created, "Success: User Management - OK"), Answer("PUT", "users/u40" + runId, new { UserName = "Kim", IsActive = true }));
            Assert.True(new BodyWornUserStore().FindItem("u40" + runId, out _));
            Assert.Null(HardwareOf("u40" + runId));
        }

        [Fact]
        public void TheCameraCheckAnswersOkAndTheCapabilitiesAreStoreAndRead()
        {
            // The camera check answers Created even though the request is a GET.
            Assert.Equal((HttpStatusCode.Created, "Success: Camera Check - OK"), Answer("GET", "cameras/BWC-0042"));

            var capabilities = SwiftClient.Send("GET", SwiftClient.Api + "capabilities");
            Assert.Equal(HttpStatusCode.OK, capabilities.Status);
            var storeAndRead = JObject.Parse(capabilities.Body)["StoreAndRead"];
            Assert.True((bool)storeAndRead["StoreBookmarks"]);
            Assert.True((bool)storeAndRead["StoreSignedVideo"]);
            Assert.False((bool)storeAndRead["StoreAuditTrailRecording"]);
        }

        [Fact]
        public void WithoutAValidTokenARequestIsUnauthorized()
        {
            // The shared token is kept and put back in finally, so the class's later tests still
            // authenticate.
            var token = SwiftClient.Token;
            try
            {
                SwiftClient.Token = null;
                // Without a token the request is refused, and the store check below shows nothing
                // was added.
                Assert.Equal(HttpStatusCode.Unauthorized, Answer("PUT", "users/u18" + runId, new { UserName = "Nobody", IsActive = true }).Item1);
                // A 16-character token of the right length that the service never issued is
                // refused as well.
                SwiftClient.Token = "0123456789abcdef";
                Assert.Equal(HttpStatusCode.Unauthorized, Answer("GET", "capabilities").Item1);
                Assert.False(new BodyWornUserStore().FindItem("u18" + runId, out _));
            }
            finally
            {
                SwiftClient.Token = token;
            }
        }

        /// <summary>
        /// Each failed request adds an error that weighs more than the last: the state shows the
        /// heaviest; an upload in progress marks the state as transferring.
        /// </summary>
        [Fact]
        public void SwiftErrorsShowInTheServiceStateHeaviestFirstAndAnUploadInProgressIsATransfer()
        {
            var now = DateTime.UtcNow;

            // An upload into a container that was never created fails and sets a transfer error.
            Assert.Equal(HttpStatusCode.InternalServerError, Upload("rec-unknown" + runId, now.AddMinutes(-2), new byte[] { 0 }).Status);
            AssertState("TransferErrorCaption", "TransferError");

            // A container started 11 years ago is refused as too old.
            var old = SwiftClient.Json("PUT", "containers/rec-old" + runId, Container(now.AddYears(-11)));
            Assert.Equal(HttpStatusCode.InternalServerError, old.Status);
            Assert.Contains("Recording too old", old.Body);
            AssertState("CorruptRecordingErrorCaption", "CorruptRecordingErrorMsg");

            // A start an hour in the future is taken as a clock problem.
            Assert.Equal(HttpStatusCode.InternalServerError, SwiftClient.Json("PUT", "containers/rec-future" + runId, Container(now.AddHours(1))).Status);
            AssertState("ClockSyncErrorCaption", "ClockSyncError");

            // This user request is expected to fail, and the state then names a device error.
            Assert.Equal(HttpStatusCode.InternalServerError, SwiftClient.Json("PUT", "users/u%2031", new { UserName = "Unreachable", IsActive = true }).Status);
            AssertState("DeviceErrorCaption", "DeviceError");

            var nobody = Container(now.AddMinutes(-2));
            nobody["UserId"] = "nobody" + runId;
            // A container whose user is unknown gives the device-not-found error.
            Assert.Equal(HttpStatusCode.InternalServerError, SwiftClient.Json("PUT", "containers/rec-nobody" + runId, nobody).Status);
            AssertState("DeviceErrorCaption", "DeviceNotFoundError");

            // An upload's body that stops half way: the service waits for the rest of it.
            var start = now.AddMinutes(-2);
            // The container has to exist before its object can be uploaded, and creating it alone
            // is no transfer.
            var pending = SwiftClient.Json("PUT", "containers/rec-pending" + runId, Container(start));
            Assert.True(pending.Status == HttpStatusCode.Created, pending.Body);
            Assert.False(service.Run.Service.State.IsTransferring);
            var request = (HttpWebRequest)WebRequest.Create(SwiftClient.Api + "containers/rec-pending" + runId + "/objects/clip.mkv");
            request.Method = "PUT";
            request.ContentType = "video/x-matroska";
            request.Headers["X-Auth-Token"] = SwiftClient.Token;
            request.Headers["X-Object-Meta-FileType"] = "Evidence";
            request.Headers["X-Object-Meta-StartTime"] = SwiftClient.Iso(start);
            request.Headers["X-Object-Meta-StopTime"] = SwiftClient.Iso(start + RecordingJobsTests.ClipLength);
            // Chunked sending with no buffering puts the first 1000 bytes on the wire while the
            // body stays open, so the service sees an upload still under way.
            request.SendChunked = true;
            request.AllowWriteStreamBuffering = false;
            var clip = File.ReadAllBytes(RecordingJobsTests.Clip);
            using (var body = request.GetRequestStream())
            {
                body.Write(clip, 0, 1000);
                body.Flush();
                ServiceRun.Until(() => service.Run.Service.State.IsTransferring, "upload pending");
                body.Write(clip, 1000, clip.Length - 1000);
            }

            // The response is read only after the body is closed; once the upload completes, the
            // state is no longer transferring.
            var answer = SwiftClient.Answer(request, null);
            Assert.True(answer.Status == HttpStatusCode.Created, answer.Body);
            Assert.False(service.Run.Service.State.IsTransferring);
        }

        /// <summary>
        /// The container uses the fixture's known user and a one-minute trigger span starting at
        /// the given time.
        /// </summary>
        private static JObject Container(DateTime start) =>
            JObject.FromObject(new { UserId = RecordingJobsService.UserId, TriggerOnTime = start, TriggerOffTime = start.AddMinutes(1) });

        /// <summary>
        /// The object's start and stop times are sent as headers one minute apart, in SwiftClient's
        /// ISO form.
        /// </summary>
        private static (HttpStatusCode Status, string Body) Upload(string containerId, DateTime start, byte[] content) =>
            SwiftClient.Send("PUT", SwiftClient.Api + "containers/" + containerId + "/objects/clip.mkv", "video/x-matroska", content, new Dictionary<string, string>
            {
                { "X-Object-Meta-FileType", "Evidence" },
                { "X-Object-Meta-StartTime", SwiftClient.Iso(start) },
                { "X-Object-Meta-StopTime", SwiftClient.Iso(start.AddMinutes(1)) }
            });

        private void AssertState(string caption, string description)
        {
            // Captions and descriptions are read from the service's own resources, so the check
            // follows any change to their text.
            var resources = new ResourceManager("Telvonex.BodyWornCameraService.Properties.Resources", typeof(MainService).Assembly);
            var state = service.Run.Service.State;
            Assert.Equal(ServiceStatus.Failed, state.ServiceStatus);
            Assert.Equal(resources.GetString(caption), state.ErrorCaption);
            // Only the text before the first '{' is compared because the service fills
            // placeholders into the description; for "X: {0}" the state must start with "X: ".
            Assert.StartsWith(resources.GetString(description).Split('{')[0], state.ErrorDescription);
        }

        /// <summary>The event server's indication that the local recording server stopped or started responding.</summary>
        private void RecordingServerResponds(bool responds)
        {
            // The recording server's FQID is looked up by its id so that the event names it as its
            // source.
            var recordingServer = Configuration.Instance.GetItem(new Guid(RecordingServer.Id), Kind.Server).FQID;
            var indication = new BaseEvent
            {
                EventHeader = new EventHeader { Message = responds ? "Server Responding" : "Server Not Responding", Source = new EventSource { FQID = recordingServer } }
            };
            // The indication is sent as a new event on the master site, the path by which the
            // service learns of the server's state.
            MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId).TransmitMessage(new Message(MessageId.Server.NewEventIndication, indication));
            // The wait ends when readiness matches the flag, so false waits until the service is
            // no longer Ready.
            ServiceRun.Until(() => (service.Run.Service.State.ServiceStatus == ServiceStatus.Ready) == responds, "recording server state");
        }
    }
}
