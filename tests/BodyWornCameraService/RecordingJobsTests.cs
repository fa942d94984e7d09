using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Recording;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.BodyWornCameraService.Service;
using Telvonex.BodyWornCameraService.Swift;
using Telvonex.Tests.OptimizerCommon;
using VideoOS.Common.Proxy.Server.WCF;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.Login;
using VideoOS.Platform.Messaging;
using Xunit;

namespace Telvonex.Tests.BodyWornCameraService
{
    /// <summary>
    /// The body-worn system's side of the API: plain HTTP requests to the service's local listener.
    /// </summary>
    internal static class SwiftClient
    {
        /// <summary>
        /// Plain HTTP on port 80; container, object and user paths are appended to it.
        /// </summary>
        public const string Api = "http://127.0.0.1:80/v1.0/Bodyworn/";

        /// <summary>
        /// Shared by every request of the process; null sends no X-Auth-Token header.
        /// </summary>
        public static string Token;

        /// <summary>
        /// Extra headers are set after the token, so a caller's own X-Auth-Token would replace it.
        /// A null contentType sends no content type.
        /// </summary>
        public static (HttpStatusCode Status, string Body) Send(string method, string url, string contentType = null, byte[] body = null, IDictionary<string, string> headers = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Three minutes for both the answer and the body transfer, as an upload may be slow to
            // be processed.
            request.Timeout = 180000;
            request.ReadWriteTimeout = 180000;
            if (Token != null)
            {
                request.Headers["X-Auth-Token"] = Token;
            }
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                request.Headers[header.Key] = header.Value;
            }
            request.ContentType = contentType;
            return Answer(request, body);
        }

        /// <summary>Sends the body, if any, and reads the answer, that of an error status too.</summary>
        public static (HttpStatusCode Status, string Body) Answer(HttpWebRequest request, byte[] body)
        {
            // A null body sends none. An empty array, as treedone sends, sets ContentLength 0 and
            // opens the stream but writes nothing.
            if (body != null)
            {
                // ContentLength has to be set before GetRequestStream opens the stream.
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            HttpWebResponse response;
            // A 4xx or 5xx answer makes GetResponse throw a WebException carrying the response.
            // The filter returns that status and body, such as a 500 with "Unsupported media",
            // while failures without a response (refused connection, timeout) still throw.
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException exception) when (exception.Response != null)
            {
                response = (HttpWebResponse)exception.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return (response.StatusCode, reader.ReadToEnd());
            }
        }

        /// <summary>
        /// JObject.FromObject takes the anonymous object's property names as the JSON names, and
        /// Json.NET writes its DateTime values as ISO text.
        /// </summary>
        public static (HttpStatusCode Status, string Body) Json(string method, string path, object value)
        {
            return Send(method, Api + path, "application/json", Encoding.UTF8.GetBytes(JObject.FromObject(value).ToString()));
        }

        /// <summary>
        /// The token is cleared first so the auth request goes without a stale one. The answer's
        /// JSON must hold a "Token" field, or the cast leaves Token null.
        /// </summary>
        public static void Authenticate()
        {
            Token = null;
            var answer = Authenticate("secret");
            Assert.Equal(HttpStatusCode.OK, answer.Status);
            Token = (string)JObject.Parse(answer.Body)["Token"];
        }

        /// <summary>
        /// The auth endpoint lies outside Api and takes the secret in X-Auth-Key, not a token.
        /// </summary>
        public static (HttpStatusCode Status, string Body) Authenticate(string secret)
        {
            return Send("GET", "http://127.0.0.1:80/auth/v1.0/", headers: new Dictionary<string, string> { { "X-Auth-Key", secret } });
        }

        /// <summary>
        /// The Z is literal and the time is not converted, so callers pass UTC times. For example,
        /// 10:14:30 UTC gives "…T10:14:30.000Z".
        /// </summary>
        public static string Iso(DateTime time)
        {
            return time.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }
    }

    /// <summary>
    /// The in-process service logged in to the stand-in VMS with its listeners open, a user with VMS
    /// hardware added over HTTP, a category that locks evidence for 30 days and raises an alarm;
    /// the alarms the VMS receives are kept.
    /// </summary>
    public sealed class RecordingJobsService : IDisposable
    {
        /// <summary>
        /// Used as each container's UserId; the recordings' source id comes back as this value.
        /// </summary>
        public const string UserId = "officer1";
        /// <summary>
        /// SaveSettings gives this category 30 days of lock; the bookmark test expects "[Evidence]"
        /// in the header and an "Incoming recording (Evidence)" alarm.
        /// </summary>
        public static readonly Category LockedCategory = new Category("7", "Evidence");

        /// <summary>
        /// The handle RegisterReceiver returns, kept so Dispose can unregister it.
        /// </summary>
        private object alarmReceiver;

        public InProcessService Run { get; private set; }

        public string OffloadFolder { get; } = ProgramRunner.TempFolder();

        public List<Alarm> Alarms { get; } = new List<Alarm>();

        /// <summary>
        /// Each test's constructor calls Start, and the Run check makes only the first call do the
        /// work. Settings are saved before the listener starts or restarts, since it reads them
        /// then. A service that is already connected, for example by another test class of the
        /// collection, gets a listener restart instead of a second login.
        /// </summary>
        public void Start(InProcessService run)
        {
            if (Run != null)
            {
                return;
            }

            Run = run;
            ServiceRun.BindCertificate();
            SaveSettings(false);
            if (run.Service.IsVmsConnected)
            {
                run.Service.RestartHttpListener();
            }
            else
            {
                run.LogIn();
            }

            // Registered before any request, so alarms raised by uploads are kept. The lock is
            // needed because the receiver adds while Alarms() copies the list.
            alarmReceiver = EnvironmentManager.Instance.RegisterReceiver((message, destination, sender) =>
            {
                lock (Alarms)
                {
                    Alarms.Add((Alarm)message.Data);
                }
                return null;
            }, new MessageIdFilter(MessageId.Server.NewAlarmCommand));
            SwiftClient.Authenticate();
            // The percent-encoded name comes back as "Officer One" in device names, bookmarks and
            // offloaded files, which the tests assert.
            var user = SwiftClient.Json("PUT", "users/" + UserId, new { UserName = "Officer%20One", IsActive = true });
            Assert.True(user.Status == HttpStatusCode.Created, user.Body);
        }

        /// <summary>The settings the listener's callback reads when it is set up.</summary>
        public void SaveSettings(bool offloadCorruptRecordings)
        {
            // Loads the saved settings and changes only these fields, so other settings keep their
            // values. The listener reads them only when set up, so a change needs
            // RestartHttpListener.
            var settingsService = new SystemSettingsService();
            var settings = settingsService.Load();
            settings.CategorySettings = new List<CategorySetting> { new CategorySetting(LockedCategory, 30, true) };
            settings.OffloadCorruptRecordings = offloadCorruptRecordings;
            settings.OffloadFolder = OffloadFolder;
            settings.OffloadRetentionTimeDays = 7;
            settingsService.Save(settings);
        }

        /// <summary>
        /// The MainService itself belongs to the collection's InProcessService fixture and stays
        /// running.
        /// </summary>
        public void Dispose()
        {
            if (alarmReceiver != null)
            {
                EnvironmentManager.Instance.UnRegisterReceiver(alarmReceiver);
            }

            ServiceRun.Forget(Constants.SettingsFile);
        }
    }

    /// <summary>
    /// Shares the collection's one MainService with InProcessServiceTests, and xUnit does not run
    /// the collection's tests in parallel.
    /// </summary>
    [Collection(InProcessServiceCollection.Name)]
    public class RecordingJobsTests : IClassFixture<RecordingJobsService>, IDisposable
    {
        /// <summary>Whole seconds an hour ago; each recording of the one source starts at a time of its own.</summary>
        private static readonly DateTime HourAgo = new DateTime(DateTime.UtcNow.AddHours(-1).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        /// <summary>
        /// Counted across every instance: the n-th instance starts n minutes before HourAgo, so no
        /// two recordings of the one source overlap.
        /// </summary>
        private static int recordings;

        /// <summary>
        /// The clip is uploaded byte for byte; its length must match ClipLength, since the clip's
        /// end time is asserted against start + ClipLength.
        /// </summary>
        internal static readonly string Clip = Path.Combine(Path.GetDirectoryName(typeof(RecordingJobsTests).Assembly.Location), "RecordingTransferDriver", "clip.mkv");
        internal static readonly TimeSpan ClipLength = TimeSpan.FromMilliseconds(2064);

        private readonly RecordingJobsService service;
        /// <summary>
        /// Reads the same recording data directory that the service writes to.
        /// </summary>
        private readonly LocalRecordingDataStore store = new LocalRecordingDataStore(Constants.RecordingDataDirectory);
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own container; its "future-"
        /// and "old-" containers are named from it.
        /// </summary>
        private readonly string id = "rec-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// HourAgo is cut to whole seconds (10:15:30.742 becomes 10:15:30), so Iso's ".000" and the
        /// service's times match it exactly. The first instance then starts at 10:14:30.
        /// </summary>
        private readonly DateTime start = HourAgo.AddMinutes(-Interlocked.Increment(ref recordings));

        public RecordingJobsTests(InProcessService run, RecordingJobsService service)
        {
            this.service = service;
            service.Start(run);
        }

        /// <summary>
        /// Only recordings that exist are deleted, as a test may create only some of the three.
        /// </summary>
        public void Dispose()
        {
            foreach (var recording in new[] { id, "future-" + id, "old-" + id }.Select(r => new RecordingId(r)).Where(store.Exists))
            {
                store.DeleteRecording(recording);
            }
        }

        [Fact]
        public void AddContainerCreatesTheRecordingWithItsMetadataClipWhichTheVmsPulls()
        {
            var answer = AddContainer(start);

            Assert.True(answer.Status == HttpStatusCode.Created, answer.Body);
            var recording = store.Load(new RecordingId(id));
            Assert.Equal(RecordingJobsService.UserId, recording.RecordingInfo.SourceId.Id);
            var clip = Assert.Single(recording.MediaClipList);
            Assert.Equal(MediaTypeFlag.Metadata, clip.MediaTypes);
            Assert.True(clip.IsComplete);
            Assert.True(File.Exists(clip.FileLocation));
            // The metadata device is named after the user's decoded name; the container's category
            // "Patrol" should appear in what it recorded.
            var recorded = RecordedMetadata("Officer One (Body worn user camera) - Metadata 1", start);
            Assert.Contains("Patrol", recorded);
        }

        [Fact]
        public void AnUploadedRecordingIsStoredAndPulledByTheVmsThroughTheDriver()
        {
            AddContainer(start);

            var answer = Upload(start, "video/x-matroska");

            Assert.True(answer.Status == HttpStatusCode.Created, answer.Body);
            var clip = store.Load(new RecordingId(id)).MediaClipList.Single(c => c.MediaTypes.HasFlag(MediaTypeFlag.Video));
            Assert.Equal(MediaFileType.MatroskaFile, clip.MediaFileType);
            // The stored file is named from the container id and the object name, under
            // Constants.MediaData; both paths are made full before comparing.
            Assert.Equal(Path.GetFullPath(Constants.MediaData + "\\" + id + "_clip.mkv"), Path.GetFullPath(clip.FileLocation));
            Assert.True(clip.IsComplete);
            // For example, a start of 10:14:30 gives an end of 10:14:32.064.
            Assert.Equal(start + ClipLength, clip.EndTimeUtc);
        }

        [Fact]
        public void AnUploadOfAnotherTypeOrOfAFutureOrTenYearOldRecordingGivesItsError()
        {
            AddContainer(start);
            // A wrong content type gets a 500 and adds no video clip to the recording.
            var wrongType = Upload(start, "video/mp4");
            Assert.Equal(HttpStatusCode.InternalServerError, wrongType.Status);
            Assert.Contains("Unsupported media: video/mp4", wrongType.Body);
            Assert.DoesNotContain(store.Load(new RecordingId(id)).MediaClipList, c => c.MediaTypes.HasFlag(MediaTypeFlag.Video));

            // start lies a little over an hour back, so two hours later is about an hour ahead of
            // now. The service sets ClockSyncError on its callback handler and raises a clock
            // alarm.
            var future = start.AddHours(2);
            var futureId = AddContainerAs("future-" + id, future);
            var inFuture = Upload(future, "video/x-matroska", futureId);
            Assert.Equal(HttpStatusCode.InternalServerError, inFuture.Status);
            Assert.Contains("is in the future", inFuture.Body);
            Assert.Equal(SwiftError.ClockSyncError, SwiftErrorOf());
            Assert.Contains(Alarms(), a => a.Description.Contains("Check that the clocks of the camera system and of this server are synchronized."));

            // Eleven years back passes the ten-year limit: the video clip stays incomplete and an
            // alarm calls the recording corrupt.
            var old = start.AddYears(-11);
            var oldId = AddContainerAs("old-" + id, old);
            var tooOld = Upload(old, "video/x-matroska", oldId);
            Assert.Equal(HttpStatusCode.InternalServerError, tooOld.Status);
            Assert.Contains("Recording too old", tooOld.Body);
            Assert.False(store.Load(new RecordingId(oldId)).MediaClipList.Single(c => c.MediaTypes.HasFlag(MediaTypeFlag.Video)).IsComplete);
            Assert.Contains(Alarms(), a => a.Description.Contains("Recording " + oldId + " is corrupt: Recording too old"));
        }

        [Fact]
        public void TreeDoneBookmarksTheWholeRecording()
        {
            AddContainer(start);
            Upload(start, "video/x-matroska");

            // treedone ends the container; the bookmark runs from start to start + ClipLength, and
            // its header reads "[category] user (…) - Camera 1".
            var answer = SwiftClient.Send("POST", SwiftClient.Api + "containers/" + id + "/treedone", "application/json", new byte[0]);

            Assert.True(answer.Status == HttpStatusCode.Created, answer.Body);
            var bookmark = Assert.Single(Bookmarks(start));
            Assert.Equal(start + ClipLength, bookmark.TimeEnd);
            Assert.Equal("[Patrol] Officer One (Body worn user camera) - Camera 1", bookmark.Header);
            Assert.Contains("Officer One", bookmark.Description);
        }

        [Fact]
        public void TreeDoneOfACorruptRecordingOffloadsItToFilesWithAnAlarm()
        {
            // Offloading is turned on only for this test. The listener is restarted so it reads
            // the setting, and a new token is fetched after the restart. The finally block undoes
            // both for the other tests.
            service.SaveSettings(true);
            service.Run.Service.RestartHttpListener();
            SwiftClient.Authenticate();
            try
            {
                // With offloading on, the eleven-year-old upload answers Created. treedone then
                // writes the clip, metadata and bookmark into files in the offload folder and
                // makes no VMS bookmark.
                var old = start.AddYears(-11);
                Assert.Equal(HttpStatusCode.Created, AddContainer(old).Status);
                Assert.Equal(HttpStatusCode.Created, Upload(old, "video/x-matroska").Status);

                var answer = SwiftClient.Send("POST", SwiftClient.Api + "containers/" + id + "/treedone", "application/json", new byte[0]);

                Assert.True(answer.Status == HttpStatusCode.Created, answer.Body);
                var folder = Path.Combine(service.OffloadFolder, Constants.RecordingFolderPrefix + id);
                Assert.Equal(File.ReadAllBytes(Clip), File.ReadAllBytes(Path.Combine(folder, "VideoFile_0.mkv")));
                Assert.True(File.Exists(Path.Combine(folder, "Metadata_0.dat")));
                Assert.Contains("Officer One", File.ReadAllText(Path.Combine(folder, "Bookmark_0.dat")));
                Assert.Empty(Bookmarks(old));
                Assert.Contains(Alarms(), a => a.EventHeader.Message == "Corrupt recording offloaded");
            }
            finally
            {
                service.SaveSettings(false);
                service.Run.Service.RestartHttpListener();
                SwiftClient.Authenticate();
            }
        }

        [Fact]
        public void AMetadataBookmarkWithALockedCategoryLocksTheEvidenceAndRaisesItsAlarm()
        {
            AddContainer(start);
            Upload(start, "video/x-matroska");

            // The bookmark covers the metadata's start and stop, one to two seconds in, and the
            // tags "car;stop" become "[car] [stop]". The evidence lock covers the whole recording,
            // and its expiry falls 30 days after the recording's end: 10:14:32.064 plus 30 days.
            var answer = SwiftClient.Json("POST", "containers/" + id + "/metadata", new
            {
                ObjectType = "App", Description = "Stopped a car", CategoryId = RecordingJobsService.LockedCategory.Id,
                CategoryName = RecordingJobsService.LockedCategory.Name, Tags = "car;stop", StartTime = start.AddSeconds(1), StopTime = start.AddSeconds(2)
            });

            Assert.True(answer.Status == HttpStatusCode.Created, answer.Body);
            var bookmark = Assert.Single(Bookmarks(start.AddSeconds(1)));
            Assert.Equal(start.AddSeconds(2), bookmark.TimeEnd);
            Assert.Equal("[Evidence] Officer One (Body worn user camera) - Camera 1", bookmark.Header);
            Assert.Contains("Tags: [car] [stop]", bookmark.Description);
            Assert.Contains("Notes: Stopped a car", bookmark.Description);
            var locked = Assert.Single(EvidenceLocks(start));
            Assert.Equal(start + ClipLength, locked.EndTime);
            Assert.Equal("Evidence", locked.Header);
            Assert.Equal(start + ClipLength + TimeSpan.FromDays(30), locked.RetentionExpire);
            Assert.Contains(Alarms(), a => a.EventHeader.Message == "Incoming recording (Evidence)");
        }

        private (HttpStatusCode Status, string Body) AddContainer(DateTime start)
        {
            return SwiftClient.Json("PUT", "containers/" + id, Container(start));
        }

        /// <summary>
        /// The answer is not checked; the id is returned so the caller can upload to it.
        /// </summary>
        private string AddContainerAs(string containerId, DateTime start)
        {
            SwiftClient.Json("PUT", "containers/" + containerId, Container(start));
            return containerId;
        }

        /// <summary>
        /// The trigger times span exactly the clip's length; the category "Patrol" shows in
        /// bookmark headers and metadata.
        /// </summary>
        private static object Container(DateTime start)
        {
            return new { UserId = RecordingJobsService.UserId, BwcSerialNumber = "BWC1", TriggerOnTime = start, TriggerOffTime = start + ClipLength, Category = "Patrol", Trigger = "Button" };
        }

        /// <summary>
        /// The start and stop headers give the recording's times, which the service checks for
        /// future or too old. containerId defaults to the test's own id.
        /// </summary>
        private (HttpStatusCode Status, string Body) Upload(DateTime start, string contentType, string containerId = null)
        {
            return SwiftClient.Send("PUT", SwiftClient.Api + "containers/" + (containerId ?? id) + "/objects/clip.mkv", contentType, File.ReadAllBytes(Clip),
                new Dictionary<string, string>
                {
                    { "X-Object-Meta-FileType", "Evidence" },
                    { "X-Object-Meta-StartTime", SwiftClient.Iso(start) },
                    { "X-Object-Meta-StopTime", SwiftClient.Iso(start + ClipLength) }
                });
        }

        /// <summary>
        /// Copied under the receiver's lock, so assertions enumerate a snapshot while alarms may
        /// still arrive.
        /// </summary>
        private List<Alarm> Alarms()
        {
            lock (service.Alarms)
            {
                return service.Alarms.ToList();
            }
        }

        /// <summary>
        /// Searches the master site's bookmarks from begin; tests pass the expected start, so a
        /// bookmark elsewhere fails Single.
        /// </summary>
        private static Bookmark[] Bookmarks(DateTime begin)
        {
            return BookmarkService.Instance.BookmarkSearchTime(EnvironmentManager.Instance.MasterSite.ServerId, begin, 0, 10, null, null, null, null);
        }

        /// <summary>
        /// Asks the management server's SOAP command service with the cached login token. Every
        /// time argument is DateTime.MinValue except the recording's start, which is passed twice.
        /// </summary>
        private static MarkedData[] EvidenceLocks(DateTime start)
        {
            var loginSettings = LoginSettingsCache.GetLoginSettings(EnvironmentManager.Instance.MasterSite);
            using (var client = new ServerCommandServiceClient(new System.ServiceModel.BasicHttpBinding(), new System.ServiceModel.EndpointAddress(loginSettings.Uri)))
            {
                var any = DateTime.MinValue.ToUniversalTime();
                return client.MarkedDataSearch(loginSettings.Token, null, null, null, any, any, start, start, any, any, any, any, 0, 10, SortOrderOption.Descending, true);
            }
        }

        /// <summary>
        /// Single throws unless exactly one metadata device has the name. The packet read at start
        /// may be absent, which gives null.
        /// </summary>
        private static string RecordedMetadata(string deviceName, DateTime start)
        {
            var device = Configuration.Instance.GetItemsByKind(Kind.Metadata).Single(m => m.Name == deviceName);
            var source = new MetadataPlaybackSource(device);
            source.Init();
            var data = source.GetNext(start);
            source.Close();
            return data?.Content.GetMetadataString();
        }

        /// <summary>
        /// Reads the private swiftCallBackHandler field and its Error property by reflection, so
        /// renaming either breaks this test.
        /// </summary>
        private SwiftError SwiftErrorOf()
        {
            var callback = typeof(MainService).GetField("swiftCallBackHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service.Run.Service);
            return (SwiftError)callback.GetType().GetProperty("Error").GetValue(callback);
        }
    }

    /// <summary>
    /// Not in the collection: it starts a service process of its own through ServiceRun instead of
    /// the in-process MainService.
    /// </summary>
    public class LowDiskSpaceTests
    {
        /// <summary>
        /// Runs a command with an 8 MB disk as "/" (a loop-mounted ext2 image: Mono lists no tmpfs
        /// among its drives), the machine's top folders bound into it.
        /// </summary>
        private const string SmallDiskLauncher = @"#!/bin/sh
root=$(mktemp -d -p ""$(dirname ""$0"")"")
image=$(mktemp -p ""$(dirname ""$0"")"")
truncate -s 8M ""$image"" && mke2fs -q -F ""$image"" || exit 1
exec unshare -m --propagation private sh -c '
root=$1; image=$2; shift 2
mount -o loop ""$image"" ""$root"" && rm ""$image"" || exit 1
for entry in /*; do
  if [ -L ""$entry"" ]; then cp -P ""$entry"" ""$root/""; elif [ -d ""$entry"" ]; then mkdir -p ""$root$entry""; mount --rbind ""$entry"" ""$root$entry""; fi
done
exec chroot ""$root"" ""$@""' small-disk ""$root"" ""$image"" ""$@""
";

        [Fact]
        public void OnADiskWithLessThanAGigabyteFreeAnUploadIsRefusedAndTheStateTellsIt()
        {
            // The script creates its root folder and disk image next to itself, here in the test's
            // temporary folder.
            var launcher = Path.Combine(ProgramRunner.TempFolder(), "small-disk.sh");
            File.WriteAllText(launcher, SmallDiskLauncher);
            // Made executable and waited for before ServiceRun runs it.
            Process.Start("chmod", "+x " + launcher).WaitForExit();
            ServiceRun.Forget(ServiceRun.ConnectionFile);
            ServiceRun.BindCertificate();
            using (var run = new ServiceRun(launcher: launcher))
            {
                Assert.Equal(LoginResult.Success, run.Control.Login(new XProtectConnectionInfo(Vms.Server.ToString(), "admin", ServiceRun.VmsPassword, "", true)).Result);
                // Requests are sent only once the service's log shows the listener started.
                ServiceRun.Until(() => run.Log.Contains("Swift listener started"), "listener");
                SwiftClient.Authenticate();

                // One byte to a container that was never added: the 8 MB disk has far less than a
                // gigabyte free, so the answer is the disk error, and the service's state caption
                // says so too.
                var answer = SwiftClient.Send("PUT", SwiftClient.Api + "containers/any/objects/clip.mkv", "video/x-matroska", new byte[] { 1 },
                    new Dictionary<string, string> { { "X-Object-Meta-FileType", "Evidence" } });

                Assert.Equal(HttpStatusCode.InternalServerError, answer.Status);
                Assert.Contains("Failed to upload recording file. Low disk space", answer.Body);
                Assert.Equal("Low disk space", run.Control.State.ErrorCaption);
            }
        }
    }
}
