/*
 * Stores a recording for a test source in the shared recording store, then reads it back through
 * the driver's playback manager. The tests check video, audio and metadata frames, their
 * timestamps, and the transfer status that the driver writes back to the clip in the store. One
 * test goes through the recording server instead: it adds hardware with this driver and has a
 * retrieval task pull the clip. Each instance keeps one recording id, one start time and one temp
 * folder. Dispose disposes every connected container, then removes the recording and the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RecordingTransferDriver.DriverFramework;
using Telvonex.ApplicationTracking;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Recording;
using Telvonex.BodyWornCamera.User;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.Tests.OptimizerCommon;
using VideoOS.Platform;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data;
using VideoOS.Platform.DriverFramework.Managers;
using VideoOS.Platform.SDK.RemoteRetrievalTasks;
using Xunit;

namespace Telvonex.Tests.RecordingTransferDriver
{
    /// <summary>
    /// The host's remote retrieval through the driver: a recording of clip.mkv (2.064 s; H.264 at
    /// 10 fps from 64 ms, GOPs of 5; AAC 16 kHz mono, 64 ms frames) and a metadata file, stored for
    /// one source in the store the service and the driver share.
    /// </summary>
    public class PlaybackTests : IDisposable
    {
        private const string Source = "drvtestsource";
        private static readonly TimeSpan ClipLength = TimeSpan.FromMilliseconds(2064);

        private readonly LocalRecordingDataStore store = new LocalRecordingDataStore(Constants.RecordingDataDirectory);
        private readonly RecordingId recordingId = new RecordingId("drvtest-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One hour back, cut to a whole second: e.g. 10:15:42.731 becomes 10:15:42.000, so start
        /// plus whole milliseconds gives exact frame times.
        /// </summary>
        private readonly DateTime start = new DateTime(DateTime.UtcNow.AddHours(-1).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "drvtest-" + Guid.NewGuid().ToString("N"));
        private readonly List<Container> containers = new List<Container>();
        /// <summary>
        /// Field initializers run before the constructor body, so this keeps the tracker's setting
        /// from before the test, which Dispose restores.
        /// </summary>
        private readonly bool throwOnError = TrackerFactory.Instance.ThrowOnError;

        public PlaybackTests()
        {
            // The host's tracker reports errors; a debug tracker that another test's code started
            // would rethrow them instead.
            Telvonex.ApplicationTracking.TrackerFactory.Instance.ThrowOnError = false;
            Directory.CreateDirectory(folder);
            TrackerFactory.Instance.ThrowOnError = false; // as in the field: tracked errors are not rethrown
        }

        public void Dispose()
        {
            TrackerFactory.Instance.ThrowOnError = throwOnError;
            containers.ForEach(c => c.Dispose());
            // A test that never stored a recording leaves nothing to delete.
            if (store.Exists(recordingId))
            {
                store.DeleteRecording(recordingId);
            }

            Directory.Delete(folder, true);
        }

        [Fact]
        public void VideoIsPlayedOneGopPerReadUntilTheClipsEnd()
        {
            var clip = StoreRecording(MediaTypeFlag.Video | MediaTypeFlag.Audio, CopyClip());
            var playback = Connect(Source).PlaybackManager;
            var id = playback.Create(Constants.VideoPlayback.ToString());

            // MoveTo the clip's start succeeds, and from then on the stored clip's video is marked
            // as transferring.
            Assert.True(playback.MoveTo(id, start, MoveCriteria.Exact));
            Assert.Equal(MediaStatus.Transferring, StoredClip(clip).VideoStatus);
            var reads = ReadAll(playback, id);
            playback.Destroy(id);

            // 20 frames at 10 fps (64, 164, …, 1964 ms) in GOPs of 5 give 4 reads, each holding
            // one GOP.
            Assert.Equal(4, reads.Count);
            foreach (var read in reads)
            {
                var headers = read.Frames.Select(f => (VideoHeader)f.Header).ToList();
                Assert.Equal(new[] { true, false, false, false, false }, headers.Select(h => h.SyncFrame));
                Assert.All(read.Frames, f => Assert.Equal(new byte[] { 0, 0, 0, 1 }, f.Data.Take(4)));
                // The low five bits after the start code hold the H.264 NAL type; 7 is an SPS.
                Assert.Equal(7, read.Frames.First().Data[4] & 0x1F); // SPS ahead of the sync frame
                // Every frame's sync timestamp equals that of its GOP's first frame.
                Assert.All(headers, h => Assert.Equal(headers[0].TimestampFrame, h.TimestampSync));
            }

            var times = reads.SelectMany(r => r.Frames).Select(f => ((VideoHeader)f.Header).TimestampFrame).ToList();
            Assert.Equal(Enumerable.Range(0, 20).Select(i => start.AddMilliseconds(64 + 100 * i)), times);
            // The first read's Next points at the second GOP's sync frame: 64 + 5 × 100 = 564 ms
            // after start.
            Assert.Equal(start.AddMilliseconds(64 + 500), reads[0].Next);
            Assert.Equal(MediaStatus.Transferring, StoredClip(clip).VideoStatus);
        }

        [Fact]
        public void TheRecordingServersRetrievalPullsTheClipThroughTheDriver()
        {
            var clip = StoreRecording(MediaTypeFlag.Video | MediaTypeFlag.Audio, CopyClip());
            Vms.Login();
            var site = EnvironmentManager.Instance.MasterSite.ServerId;
            var recordingServer = new SiteConfiguration(site).RecordingServer;
            var recordingServers = new RecordingServerConfigurationService(site);
            Assert.True(recordingServers.TryGetHardwareDriverById(recordingServer, Constants.DriverId, out var driver));
            var hardware = recordingServers.AddHardware(recordingServer, Source, driver.Path, Constants.DriverDefaultUser, Constants.DriverDefaultPassword);
            try
            {
                var hardwareId = hardware.Properties.Single(p => p.Key == "Id").Value;
                var camera = Configuration.Instance.GetItemsByKind(Kind.Camera).Single(c => c.FQID.ParentId.ToString() == hardwareId);
                using (var manager = new RetrievalTaskManager(EnvironmentManager.Instance.MasterSite))
                {
                    manager.Connect();
                    var task = manager.Retrieve(camera.FQID.ObjectId, start, start + ClipLength);
                    // Polls every 100 ms for up to 200 rounds, about 20 seconds, while the task is
                    // inactive or in progress.
                    for (var i = 0; i < 200 && (task.State == TaskState.Inactive || task.State == TaskState.InProgress); i++)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    Assert.Equal(TaskState.Finished, task.State);
                    Assert.Equal(100, task.PercentCompleted);
                    task.Cleanup();
                }

                // After the retrieval, the clip is still marked transferring and is not flagged as
                // an error.
                Assert.Equal(MediaStatus.Transferring, StoredClip(clip).VideoStatus);
                Assert.False(StoredClip(clip).IsError);
            }
            finally
            {
                // The hardware is removed even when an assertion above fails.
                recordingServers.DeleteHardware(hardware);
            }
        }

        [Fact]
        public void AudioIsPlayedAsAacWithAdtsHeaders()
        {
            StoreRecording(MediaTypeFlag.Video | MediaTypeFlag.Audio, CopyClip());
            var playback = Connect(Source).PlaybackManager;
            var id = playback.Create(Constants.AudioPlayback.ToString());

            Assert.True(playback.MoveTo(id, start, MoveCriteria.Exact));
            var reads = ReadAll(playback, id);

            var frames = Assert.Single(reads).Frames.ToList();
            // Frames start every 64 ms. The 32nd starts at 1984 ms and ends at 2048 ms; a 33rd
            // would end at 2112 ms, past the 2064 ms clip.
            Assert.Equal(32, frames.Count); // the frame that ends past the clip's end is left out
            foreach (var frame in frames)
            {
                var header = (AudioHeader)frame.Header;
                Assert.Equal(18u, header.CodecType);
                Assert.Equal(16000, header.Frequency);
                Assert.Equal(1, header.ChannelCount);
                Assert.Equal(0xFF, frame.Data[0]);
                // In ADTS byte 1, the mask 0xF6 keeps the last four sync bits and the two layer
                // bits, which must read 1111 and 00. It ignores the version and protection bits.
                Assert.Equal(0xF0, frame.Data[1] & 0xF6);
                Assert.Equal(8, (frame.Data[2] >> 2) & 0x0F); // 16 kHz
                // The 13-bit ADTS frame length comes from the low two bits of byte 3, all of byte
                // 4 and the top three bits of byte 5. It must equal the whole frame's size, header
                // included.
                Assert.Equal(frame.Data.Length, ((frame.Data[3] & 0x03) << 11) | (frame.Data[4] << 3) | (frame.Data[5] >> 5));
            }

            // The last frame is the 32nd, which starts at 31 × 64 = 1984 ms.
            Assert.Equal(start.AddMilliseconds(64 * 31), ((AudioHeader)frames.Last().Header).Timestamp);
        }

        [Fact]
        public void MetadataIsPlayedOneItemPerRead()
        {
            var file = Path.Combine(folder, "meta" + Constants.ContainerMetadataFileSuffix);
            using (var stream = File.Create(file))
            {
                var service = new MetadataTransferFileService();
                // The items sit at offsets of 100, 600 and 1600 ms, which the read-back timestamps
                // are checked against, relative to start.
                service.WriteData(stream, new MetadataTransferData(100, "<gps n=\"1\"/>"));
                service.WriteData(stream, new MetadataTransferData(600, "<gps n=\"2\"/>"));
                service.WriteData(stream, new MetadataTransferData(1600, "<gps n=\"3\"/>"));
            }

            StoreRecording(MediaTypeFlag.Metadata, file, MediaFileType.MetadataXml);
            var playback = Connect(Source).PlaybackManager;
            var id = playback.Create(Constants.MetadataPlayback.ToString());

            Assert.True(playback.MoveTo(id, start, MoveCriteria.Exact));
            // Each read must carry exactly one frame.
            var frames = ReadAll(playback, id).Select(r => Assert.Single(r.Frames)).ToList();

            Assert.Equal(new[] { "<gps n=\"1\"/>", "<gps n=\"2\"/>", "<gps n=\"3\"/>" }, frames.Select(f => System.Text.Encoding.UTF8.GetString(f.Data)));
            Assert.Equal(new[] { 100, 600, 1600 }.Select(ms => start.AddMilliseconds(ms)), frames.Select(f => ((MetadataHeader)f.Header).Timestamp));
        }

        [Fact]
        public void ASourceWithoutRecordingOrFileIsNotPlayed()
        {
            var playback = Connect("drvtestnosource").PlaybackManager;
            // No recording is stored for this source, so MoveTo fails.
            Assert.False(playback.MoveTo(playback.Create(Constants.VideoPlayback.ToString()), start, MoveCriteria.Exact));

            // A clip whose file is gone: the transfer of that media type is marked failed.
            var clip = StoreRecording(MediaTypeFlag.Video | MediaTypeFlag.Audio, Path.Combine(folder, "gone.mkv"));
            // This container is connected after the recording was stored. The same container also
            // serves the third case below.
            playback = Connect(Source).PlaybackManager;
            Assert.False(playback.MoveTo(playback.Create(Constants.AudioPlayback.ToString()), start, MoveCriteria.Exact));
            // The failure is written back to the clip: its audio status becomes Error and IsError
            // is set.
            Assert.Equal(MediaStatus.Error, StoredClip(clip).AudioStatus);
            Assert.True(StoredClip(clip).IsError);

            // A file that is no Matroska file: the same.
            var notMatroska = Path.Combine(folder, "text.mkv");
            File.WriteAllText(notMatroska, "not a recording");
            clip = StoreRecording(MediaTypeFlag.Video | MediaTypeFlag.Audio, notMatroska);
            Assert.False(playback.MoveTo(playback.Create(Constants.VideoPlayback.ToString()), start, MoveCriteria.Exact));
            Assert.Equal(MediaStatus.Error, StoredClip(clip).VideoStatus);
        }

        [Fact]
        public void OnlyTheDriversDevicesCanBePlayedBack()
        {
            var playback = Connect(Source).PlaybackManager;

            // A device id that is not one of the driver's playback devices is refused with
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => playback.Create(Guid.NewGuid().ToString()));
        }

        /// <summary>The site's recording server, read without the process-wide client of ConfigApiUtilityService.</summary>
        private class SiteConfiguration : BaseConfigurationService
        {
            public SiteConfiguration(ServerId site) : base(site)
            {
            }

            /// <summary>
            /// Single throws unless the site has exactly one recording server.
            /// </summary>
            public VideoOS.ConfigurationAPI.ConfigurationItem RecordingServer => ConfigurationService.GetChildItems("/RecordingServerFolder").Single();
        }

        /// <summary>
        /// Every container connected here is kept in the list so that Dispose can dispose it.
        /// </summary>
        private Container Connect(string source)
        {
            var container = new RecordingTransferDriverDefinition().Connect(new Uri("http://" + source + "/"), Constants.DriverDefaultUser, null, new List<HardwareSetting>());
            containers.Add(container);
            return container;
        }

        /// <summary>
        /// Reads until ReadData returns null, capped at 100 reads so an endless stream cannot hang
        /// the test. Each read must be followed by a successful Navigate to the next one.
        /// </summary>
        private static List<PlaybackReadResponse> ReadAll(PlaybackManager playback, Guid id)
        {
            var reads = new List<PlaybackReadResponse>();
            for (var read = playback.ReadData(id); read != null && reads.Count < 100; read = playback.ReadData(id))
            {
                reads.Add(read);
                Assert.True(playback.Navigate(id, NavigateCriteria.Next));
            }

            return reads;
        }

        /// <summary>
        /// Copies the clip shipped beside the test assembly into this instance's folder. The stored
        /// recording then points at a file that Dispose deletes.
        /// </summary>
        private string CopyClip()
        {
            var file = Path.Combine(folder, "clip.mkv");
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(PlaybackTests).Assembly.Location), "RecordingTransferDriver", "clip.mkv"), file);
            return file;
        }

        private MediaClip StoreRecording(MediaTypeFlag mediaTypes, string file, MediaFileType fileType = MediaFileType.MatroskaFile)
        {
            // The clip spans from start to start + 2064 ms, the clip's length.
            var clip = new MediaClip(recordingId, fileType, mediaTypes, start, start + ClipLength, 0.01, file);
            // Blocks until the store has written the recording under this instance's recording id,
            // for a new user source built from the source name.
            store.CreateAsync(recordingId, new RecordingInfo(new UserSourceIdFactory().CreateNew(Source), new PropertyCollection("test")), false, new List<MediaClip> { clip }).Wait();
            return clip;
        }

        private MediaClip StoredClip(MediaClip clip)
        {
            // Reloads the recording from the store and picks the clip equal to the given one, so
            // the statuses the driver wrote become visible.
            return store.Load(recordingId).MediaClipList.Single(c => c.Equals(clip));
        }
    }
}
