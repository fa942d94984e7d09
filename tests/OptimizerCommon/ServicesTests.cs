/*
 * Tests the audio clients against local servers. The first test points AampApiService at a
 * LocalHttpsServer answering through AudioServer and checks data, certificate pinning and error
 * kinds. The others build a site with a camera and a speaker, store a Pro, Edge or legacy audio
 * configuration, and check the targets the matching client derives from it. Where clips are
 * played, DriverFor relays the driver commands the client sends through the VMS to a FakeCamera,
 * whose logged requests show what reached the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.Persistence.Stores.AudioEdgeConfig;
using Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig;
using Telvonex.OptimizerCommon.Persistence.Stores.AudioProConfig;
using Telvonex.OptimizerCommon.Services.SpeakerManager;
using Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService;
using System.Net.Http;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    public class ServicesTests
    {
        /// <summary>
        /// Matches the credentials LocalHttpsServer is started with, so requests pass its Basic
        /// check.
        /// </summary>
        private static readonly NetworkCredential Operator = new NetworkCredential("operator", "secret");

        /// <summary>
        /// Routes on method and path. The three known calls answer 200, and anything else, such as
        /// a target lookup by id, gets 404 with a JSON error body.
        /// </summary>
        private static (int, string) AudioServer(string method, string path, string body)
        {
            switch (method + " " + path)
            {
                case "GET /api/serverInfo":
                    return (200, "{\"apiVersions\":[\"1.1\"],\"serverName\":\"audio\",\"serverPort\":443,\"siteName\":\"Main\"}");
                case "GET /api/v1.1/targets":
                    return (200, "[{\"id\":\"zone-1\",\"enabled\":true,\"niceName\":\"Lobby\",\"status\":\"idle\"}]");
                case "POST /api/v1.1/audioSessions/oneshotPlayAudioFiles":
                    return (200, string.Empty);
                default:
                    return (404, "{\"error\":\"not found\"}");
            }
        }

        [Fact]
        public async Task AampApiServiceTalksToTheAudioServerWithItsPinnedKey()
        {
            using (var server = new LocalHttpsServer("operator", "secret", AudioServer))
            {
                // The expected public key is the test server's own, so the client accepts that
                // server's self-signed certificate.
                var api = new AampApiService(Operator, server.Certificate.GetPublicKeyString(), server.Address);

                var info = await api.GetServerInfoAsync();
                Assert.Equal("Main", info.Data.SiteName);
                Assert.Equal("CN=audio.test", info.CertificateInfo.Subject);
                // The certificate itself is reported as not valid, yet the call succeeded, so
                // acceptance rests on the key match.
                Assert.False(info.CertificateInfo.IsValid);

                var target = Assert.Single((await api.GetAllTargetsAsync()).Data);
                Assert.Equal("Lobby", target.NiceName);
                Assert.True(target.Enabled);

                await api.PlayAudioClipAsync(new List<string> { "zone-1" }, "clip-7", "HIGH");
                // The last logged request is the play call, since requests refused for missing
                // credentials never enter the log.
                var play = server.Requests.Last();
                Assert.StartsWith("POST /api/v1.1/audioSessions/oneshotPlayAudioFiles ", play);
                Assert.Contains("clip-7", play);
                Assert.Contains("zone-1", play);

                // There is no route for a single target, so the server's 404 surfaces as an
                // HttpErrorStatus exception carrying NotFound.
                var notFound = await Assert.ThrowsAsync<AampApiException>(() => api.GetTargetByIdAsync("zone-9"));
                Assert.Equal(AampApiErrorType.HttpErrorStatus, notFound.ErrorType);
                Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);

                // A key that does not match fails with a Certificate error, which still reports
                // the server certificate's subject.
                var otherKey = new AampApiService(Operator, "00", server.Address);
                var certificate = await Assert.ThrowsAsync<AampApiException>(() => otherKey.GetServerInfoAsync());
                Assert.Equal(AampApiErrorType.Certificate, certificate.ErrorType);
                Assert.Equal("CN=audio.test", certificate.CertificateInfo.Subject);
            }

            // Takes a free port and releases it, so nothing listens at the address and the call
            // fails with NoConnection.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var closed = new Uri("https://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/");
            port.Stop();
            var noServer = await Assert.ThrowsAsync<AampApiException>(() => new AampApiService(Operator, "00", closed).GetServerInfoAsync());
            Assert.Equal(AampApiErrorType.NoConnection, noServer.ErrorType);
        }
    
        /// <summary>Logs in to the stand-in site and adds one device (camera, metadata and speaker) on the recording server.</summary>
        private static (Item Camera, Item Speaker) SiteWithSpeakerAndCamera()
        {
            Vms.Login();
            // The hardware is added on the first recording server, with a device address on port 1
            // of the loopback.
            var recordingServer = new ConfigApiUtilityService().GetAllRecordingServers().First();
            var hardware = new RecordingServerConfigurationService(EnvironmentManager.Instance.MasterSite.ServerId)
                .AddHardware(recordingServer, "http://127.0.0.1:1/", "HardwareDriver[1]", "root", "pass");
            // Takes the last configured item of a kind, which the test uses as the device just
            // added.
            Item Device(Guid kind) => Configuration.Instance.GetItemsByKind(kind).Last();
            return (Device(Kind.Camera), Device(Kind.Speaker));
        }

        /// <summary>
        /// Plays the recording server's device driver: each driver command sent through the VMS is
        /// made as an HTTP request to the device, whose answer goes back as the driver response.
        /// </summary>
        private static object DriverFor(FakeCamera device)
        {
            // Returns the registration handle, which callers pass to UnRegisterReceiver when done.
            return EnvironmentManager.Instance.RegisterReceiver((message, destination, sender) =>
            {
                var command = (DriverCommandData)message.Data;
                // Driver commands have the form "VERB:path" and are split at the first colon, so
                // "GET:telvonex-cgi/param.cgi" gives verb GET and path telvonex-cgi/param.cgi.
                var verb = command.Command.Substring(0, command.Command.IndexOf(':'));
                var path = command.Command.Substring(verb.Length + 1);
                using (var http = new HttpClient())
                {
                    var url = $"http://127.0.0.1:{device.Port}/{path}";
                    // A GET sends the command parameter as the query string, and any other verb
                    // posts it as the body.
                    var reply = verb == "GET"
                        ? http.GetAsync(url + "?" + command.Parameter).Result
                        : http.PostAsync(url, new StringContent(command.Parameter)).Result;
                    // SyncObject is copied from the command so the response can be paired with the
                    // command that asked for it.
                    var response = new DriverResponseData { SyncObject = command.SyncObject, Success = reply.IsSuccessStatusCode };
                    if (reply.IsSuccessStatusCode)
                    {
                        response.Response = reply.Content.ReadAsStringAsync().Result;
                    }
                    else
                    {
                        // A failing device status becomes ErrorText, e.g. "Device answered 404"
                        // for a path the FakeCamera has no handler for.
                        response.ErrorText = "Device answered " + (int)reply.StatusCode;
                    }

                    // The response is sent back to the command's destination as a DriverResponse
                    // message.
                    EnvironmentManager.Instance.PostMessage(new Message(MessageId.Control.DriverResponse, response), destination);
                }

                return null;
            }, new MessageIdFilter(MessageId.Control.DriverCommand));
        }

        [Fact]
        public async Task ProClientTargetsZonesOfTheAudioManagerWithTheirCamerasAndClips()
        {
            var (camera, speaker) = SiteWithSpeakerAndCamera();
            var config = new AudioProConfigurationService();
            // The site lists the new speaker. zone-1 gets the camera, while dev-2 gets none.
            config.AddOrUpdateSite(new AudioProSite("site-1", "Main", new List<Guid> { speaker.FQID.ObjectId }));
            var zone = new AudioProZone("zone-1", "Lobby", "site-1");
            config.Zones = new List<AudioProZone> { zone, new AudioProZone("dev-2", "Door", "site-1") };
            config.AddCameraToZone(zone, camera.FQID.ObjectId.ToString());
            config.AudioFiles = new List<AudioProAudioFile> { new AudioProAudioFile("clip-7", "Closing") };

            // Instance is a shared client, and it reads the configuration stored above.
            var client = ProAudioTargetClient.Instance;

            var lobby = Assert.Single(client.GetAudioTargetsForCamera(camera.FQID.ObjectId));
            Assert.Equal("Lobby", lobby.Name);
            Assert.False(lobby.IsStandalone);
            Assert.True(client.GetAllAudioTargets().Single(t => t.Id == "dev-2").IsStandalone);
            var clip = Assert.Single(await client.ListMediaClipsAsync(lobby));
            Assert.Equal(("clip-7", "Closing"), (clip.ClipId, clip.Name));

            // Playing reserves the zone's speaker through the driver's audio manager proxy first.
            using (var audioManager = new FakeCamera())
            {
                var reservation = Guid.NewGuid();
                // The reservation answer carries a new id and an expiry one hour ahead, and the
                // clip request must then quote that id.
                audioManager.On("api/v1/reservation", body => "{\"code\":200,\"reservationId\":\"" + reservation + "\",\"vmsSpeakerChannel\":0,\"expires\":\"" + DateTime.UtcNow.AddHours(1).ToString("o") + "\"}");
                audioManager.On("api/v1/audio-clip", body => "{\"code\":200,\"aampCode\":200}");
                var driver = DriverFor(audioManager);
                try
                {
                    await client.StartAudioClipAsync(lobby, clip);
                }
                finally
                {
                    // Unregistered in finally so the receiver does not answer driver commands in
                    // later tests.
                    EnvironmentManager.Instance.UnRegisterReceiver(driver);
                }

                Assert.Equal(speaker.FQID, Assert.Single(lobby.Speakers));
                // Both calls reached the audio manager: a create reservation naming zone-1, then a
                // clip play quoting the reservation id and clip-7.
                Assert.Contains(audioManager.Requests, r => r.StartsWith("POST api/v1/reservation") && r.Contains("\"create\"") && r.Contains("zone-1"));
                Assert.Contains(audioManager.Requests, r => r.StartsWith("POST api/v1/audio-clip") && r.Contains(reservation.ToString()) && r.Contains("clip-7"));
            }
        }

        [Fact]
        public async Task EdgeClientTalksToTheZonePagingSpeaker()
        {
            var (camera, speaker) = SiteWithSpeakerAndCamera();
            var config = new AudioEdgeConfigurationService();
            // zone-e's paging source is the new speaker, while zone-x points at a new Guid that
            // names no device.
            var zone = new AudioEdgeZone("zone-e", "Yard", false, speaker.FQID.ObjectId, false);
            zone.TransmitPagingSources.Add(speaker.FQID.ObjectId);
            config.UpdateZoneList(new List<AudioEdgeZone> { zone, new AudioEdgeZone("zone-x", "Unpaged", false, Guid.NewGuid(), false) });
            config.AddCameraToZone(zone, camera.FQID.ObjectId.ToString());

            using (var client = new EdgeAudioTargetClient())
            {
                // Only zone-e comes back as a target, with the speaker and the camera bound to it.
                var yard = Assert.Single(client.GetAllAudioTargets());
                Assert.Equal(speaker.FQID, Assert.Single(yard.Speakers));
                Assert.Equal(camera.FQID, Assert.Single(yard.Cameras));
                Assert.True(yard.IsAccessible);

                using (var device = new FakeCamera())
                {
                    // In the clip listing answer, clips sit at slots M0 and M3, with a gap between
                    // them.
                    device.On("telvonex-cgi/param.cgi", query => "root.MediaClip.MaxGroups=10\nroot.MediaClip.M0.Location=/clips/welcome.au\nroot.MediaClip.M0.Name=Welcome\nroot.MediaClip.M0.Type=audio\n"
                        + "root.MediaClip.M3.Location=/clips/closing.au\nroot.MediaClip.M3.Name=Closing\nroot.MediaClip.M3.Type=audio\nroot.MediaClip.NbrOfClips=2\n");
                    device.On("telvonex-cgi/mediaclip.cgi", query => "OK");
                    var driver = DriverFor(device);
                    try
                    {
                        var clips = await client.ListMediaClipsAsync(yard);
                        Assert.Equal(new[] { "Welcome", "Closing" }, clips.Select(c => c.Name));

                        await client.StartAudioClipAsync(yard, clips[1]);
                        // Closing is second in the list but sits at slot M3, so play asks for
                        // clip=3 rather than its list position.
                        Assert.Contains(device.Requests, r => r.StartsWith("GET telvonex-cgi/mediaclip.cgi?action=play&clip=3"));
                    }
                    finally
                    {
                        EnvironmentManager.Instance.UnRegisterReceiver(driver);
                    }
                }

                var meterEvents = 0;
                // Interlocked is used because the event can be raised off the test thread.
                client.OnAudioMeterChanged += (s, e) => Interlocked.Increment(ref meterEvents);
                // Talk runs until the token cancels it after 500 ms. It must end with a
                // cancellation exception, and meter events must have fired meanwhile.
                using (var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(500)))
                {
                    await Assert.ThrowsAnyAsync<OperationCanceledException>(() => client.TalkAsync(yard, cts.Token));
                }

                Assert.True(meterEvents > 0);
            }
        }

        [Fact]
        public void LegacyClientTargetsAudioGroupsAndTheirZones()
        {
            var (camera, speaker) = SiteWithSpeakerAndCamera();
            // Floor 1 holds the speaker and the camera. Its Corridor zone is led by the same
            // speaker and has no speakers or cameras of its own.
            var group = new AudioGroup
            {
                Id = new FQID(speaker.FQID.ServerId, Guid.Empty, Guid.NewGuid(), FolderType.UserDefined, Kind.Speaker),
                Name = "Floor 1",
                SpeakerList = new List<FQID> { speaker.FQID },
                CameraList = new List<FQID> { camera.FQID },
                ZoneList = new List<Zone> { new Zone { IdGuid = Guid.NewGuid(), Name = "Corridor", Leader = speaker.FQID, SpeakerList = new List<FQID>(), CameraList = new List<FQID>(), ZoneList = new List<Zone>() } },
            };
            var store = new AudioConfigurationService();
            // Loads the stored configuration and adds the group to it, so groups already stored
            // stay in place.
            var configuration = store.Load();
            configuration.FolderToAudioGroupMap[group.Id.ObjectId] = group;
            store.Save(configuration);

            using (var client = new LegacyAudioTargetClient())
            {
                var targets = client.GetAllAudioTargets();

                var floor = targets.Single(t => t.Name == "Floor 1");
                // The same speaker is listed twice, matching the group's speaker list plus its
                // zone's leader.
                Assert.Equal(new[] { speaker.FQID, speaker.FQID }, floor.Speakers);
                Assert.True(floor.IsAccessible);
                var hall = targets.Single(t => t.Name == "Corridor");
                Assert.True(hall.IsStandalone);
                // Only Floor 1 lists the camera, so it is the one target returned for that camera.
                Assert.Equal("Floor 1", Assert.Single(client.GetAudioTargetsForCamera(camera.FQID.ObjectId)).Name);
            }
        }
    }
}
