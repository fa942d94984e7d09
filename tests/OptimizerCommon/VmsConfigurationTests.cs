/*
 * Exercises the library's hardware, connection, role, version and driver-command services against
 * the VMS site that Vms.Login signs the test process into. xUnit builds a new instance for each
 * test, so the constructor logs in before every test, and each test reads the master site's
 * ServerId through Site. The hardware tests add hardware to the site's single recording server and
 * find its camera in the configuration item tree; the first of them deletes its hardware again.
 * The version and messaging tests change process-wide EnvironmentManager state and undo it in
 * finally blocks, so later tests see the original environment type and no extra receiver.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.DriverCommands;
using Telvonex.OptimizerCommon.Network;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    public class VmsConfigurationTests
    {
        public VmsConfigurationTests()
        {
            // Vms.Login only adds the server and logs in while IsLoggedIn is false, so running it
            // before every test repeats the login only once per process.
            Vms.Login();
        }

        private static ServerId Site => EnvironmentManager.Instance.MasterSite.ServerId;

        [Fact]
        public void HardwareIsAddedToTheRecordingServerAndConfigured()
        {
            // Single throws unless the site has exactly one recording server, so the test depends
            // on a one-server site.
            var recordingServer = new ConfigApiUtilityService().GetAllRecordingServers().Single();
            var recordingServers = new RecordingServerConfigurationService(Site);
            // The driver is looked up by the maker's driver id constant; its Path is what
            // AddHardware takes as the driver argument.
            Assert.True(recordingServers.TryGetHardwareDriverById(recordingServer, Telvonex.BodyWornCamera.Constants.DriverId, out var driver));

            // The last argument comes back as the camera's device driver id in the assertion
            // further down, and the user and password are read back unchanged right after.
            var hardware = recordingServers.AddHardware(recordingServer, "127.0.0.1", driver.Path, "root", "first", "VideoPlayback:1");
            var service = new HardwareConfigurationService(Site);

            Assert.Equal("root", service.GetUserName(hardware));
            Assert.Equal("first", service.GetPassword(hardware));
            service.SetPassword(hardware, "second");
            service.SetUserName(hardware, "admin");
            // The hardware is re-read by the GUID in its Id property, so the assertion checks the
            // password stored on the site rather than the item already held.
            Assert.Equal("second", service.GetPassword(service.GetHardwareById(new Guid(hardware.Properties.Single(p => p.Key == "Id").Value))));
            // Hardware added with the maker's driver counts as the maker's device; the next test
            // shows that hardware on HardwareDriver[1] does not.
            Assert.True(service.IsTelvonexDevice(hardware));

            // The camera is the one Camera item whose ParentId equals the hardware's Id; Single
            // fails if the hardware exposes no camera or more than one.
            var camera = Configuration.Instance.GetItemsByKind(Kind.Camera).Single(c => c.FQID.ParentId.ToString() == hardware.Properties.Single(p => p.Key == "Id").Value);
            var cameraId = camera.FQID.ObjectId.ToString();
            Assert.True(service.IsTelvonexDevice(camera.FQID));
            Assert.Equal("VideoPlayback:1", service.GetDeviceDriverId(cameraId));
            service.SetRelatedDevice(cameraId, "Microphone[1]");
            service.SetRelatedDevice(cameraId, "Metadata[2]");
            // The first relation is still reported after a second one is set, so setting a related
            // device adds to the camera's relations rather than replacing them.
            Assert.True(service.IsRelated(cameraId, "Microphone[1]"));
            service.DisableMotionDetection(cameraId);

            // Deleting through a freshly fetched item and then failing TryGetHardwareById shows
            // the hardware is gone from the recording server for later tests.
            recordingServers.DeleteHardware(service.GetHardwareById(new Guid(hardware.Properties.Single(p => p.Key == "Id").Value)));
            Assert.False(recordingServers.TryGetHardwareById(recordingServer, hardware.Properties.Single(p => p.Key == "Id").Value, out _));
        }

        [Fact]
        public async Task CameraConnectionIsBuiltFromTheVmsConfiguration()
        {
            using (var camera = new FakeCamera())
            {
                // The fake camera answers this path with the same text whatever the query, which
                // is what the driver call below must return verbatim.
                camera.On("telvonex-cgi/param.cgi", q => "root.Brand.ProdShortName=BWC\n");
                var recordingServer = new ConfigApiUtilityService().GetAllRecordingServers().Single();
                // Here the address is a full URL carrying the fake camera's port, and the driver
                // is HardwareDriver[1] rather than the maker's.
                var hardware = new RecordingServerConfigurationService(Site).AddHardware(recordingServer, $"http://127.0.0.1:{camera.Port}/", "HardwareDriver[1]", "service", "s3cret");
                var hardwareId = hardware.Properties.Single(p => p.Key == "Id").Value;
                var cameraFqid = Configuration.Instance.GetItemsByKind(Kind.Camera).Single(c => c.FQID.ParentId.ToString() == hardwareId).FQID;

                var device = NetworkDeviceFactory.Create(cameraFqid);

                // The factory takes host and port from the hardware's URL and the credentials
                // stored with the hardware; an http URL gives SecurityOptions.None.
                Assert.Equal(("127.0.0.1", camera.Port, "service", "s3cret"), (device.Host, device.HttpPort, device.UserName, device.Password));
                Assert.Equal(SecurityOptions.None, device.SecurityOptions);
                Assert.Equal("root.Brand.ProdShortName=BWC\n", await new DeviceDriver(device).SendGetCommandAsync("telvonex-cgi/param.cgi", "action=list"));
                // Even though the camera answers the maker's request, hardware on this driver is
                // not counted as the maker's device.
                Assert.False(new HardwareConfigurationService(Site).IsTelvonexDevice(hardware));
            }
        }

        [Fact]
        public void UserRolesAndAdminRightsComeFromTheSite()
        {
            var users = new UserConfigurationService(Site);

            // The logged-in user is an administrator, a member of Administrators only, and that
            // role holds the Any/Any permission; a newly created role does not include the user.
            Assert.True(users.IsAdmin());
            var role = users.CreateRole("Operators", "Body worn operators");
            Assert.Equal("Operators", role.DisplayName);
            Assert.False(users.IsMemberOfRole("Operators"));
            Assert.Equal(new[] { "Administrators" }, users.GetMyRoles().Select(r => r.DisplayName));
            Assert.True(users.HasPermission(users.GetRole("Administrators"), "Any", "Any"));
        }

        [Fact]
        public void VersionAndEditionAreReadFromTheSite()
        {
            Assert.Equal(ServerType.Corporate, SystemInfoHelper.GetServerType());
            Assert.True(XProtectVersionService.IsCCode());
            // The product version string starts with 24.1, so client comparisons succeed for 2023
            // R2 and fail for 2024 R2.
            Assert.StartsWith("24.1", SystemInfoHelper.GetProductVersion());
            Assert.True(XProtectVersionService.IsSameOrNewerClientVersion(XProtectVersions.Version2023R2));
            Assert.False(XProtectVersionService.IsSameOrNewerClientVersion(XProtectVersions.Version2024R2));

            var environmentType = EnvironmentManager.Instance.EnvironmentType;
            // EnvironmentManager.Instance is shared by every test, so the old environment type is
            // saved above and restored in finally; while it is SmartClient, the server version
            // comparisons are the ones checked.
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.SmartClient;
            try
            {
                Assert.True(XProtectVersionService.IsSmartClient());
                Assert.True(XProtectVersionService.IsSameOrNewerServerVersion(XProtectVersions.Version2024R1));
                Assert.False(XProtectVersionService.IsSameOrNewerServerVersion(XProtectVersions.Version2024R2));
            }
            finally
            {
                EnvironmentManager.Instance.EnvironmentType = environmentType;
            }
        }

        [Fact]
        public async Task DriverCommandsTravelThroughTheVmsMessaging()
        {
            // The camera FQID has an empty parent and a fresh object id; no such camera exists, as
            // the receiver below answers in place of a recording server.
            var camera = new FQID(Site, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Camera);
            string received = null;
            // This receiver answers DriverCommand messages: commands starting with GET: succeed
            // with fixed text, any other command gets an error text naming the destination's
            // object id.
            var recordingServer = EnvironmentManager.Instance.RegisterReceiver((message, destination, sender) =>
            {
                var command = (DriverCommandData)message.Data;
                received = command.Command + " " + command.Parameter;
                var response = command.Command.StartsWith("GET:")
                    ? new DriverResponseData { SyncObject = command.SyncObject, Success = true, Response = "root.Brand=Telvonex" }
                    : new DriverResponseData { SyncObject = command.SyncObject, ErrorText = "Send driver command not allowed for " + destination.ObjectId };
                // The response carries the command's SyncObject back and is posted to the
                // message's destination.
                EnvironmentManager.Instance.PostMessage(new Message(MessageId.Control.DriverResponse, response), destination);
                return null;
            }, new MessageIdFilter(MessageId.Control.DriverCommand));
            try
            {
                var sender = new DriverCommandSender(camera);

                Assert.Equal("root.Brand=Telvonex", await sender.SendGetCommandAsync("telvonex-cgi/param.cgi", "action=list"));
                // A GET is sent as Command "GET:" plus the path, with the query as Parameter,
                // which joins to this string.
                Assert.Equal("GET:telvonex-cgi/param.cgi action=list", received);
                // A POST has no GET: prefix, so the receiver replies with error text, and the
                // sender raises DriverCommandException with ResponseStatus NotAllowed.
                var error = await Assert.ThrowsAsync<DriverCommandException>(() => sender.SendPostCommandAsync("telvonex-cgi/featureflag.cgi", "{}"));
                Assert.Equal(ResponseStatus.NotAllowed, error.ResponseStatus);
            }
            finally
            {
                // Unregistering stops this receiver from answering driver commands in later tests.
                EnvironmentManager.Instance.UnRegisterReceiver(recordingServer);
            }
        }
    }
}
