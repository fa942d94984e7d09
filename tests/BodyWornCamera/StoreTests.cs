/*
 * Tests the stores that persist data to files. SystemSettingsService creates its file when
 * constructed, and a later load upgrades what it reads. The user and device stores each write to
 * their own file, and a new instance sees what earlier ones wrote. Two LocalRecordingDataStore
 * instances over one directory see each other's clip status changes and purge files once clips are
 * complete. XmlDataStore refuses to load a file whose text was changed. The settings, user and
 * device files have fixed paths from Constants, so those tests delete them before and after
 * running.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.ItemStore;
using Telvonex.BodyWornCamera.Recording;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.OptimizerCommon.Persistence;
using Telvonex.BodyWornCamera.User;
using Xunit;

namespace Telvonex.Tests.BodyWornCamera
{
    public class StoreTests
    {
        [Fact]
        public void SettingsAreCreatedOnFirstRunThenUpgradedAndKept()
        {
            // Starting without the file makes the constructor below see a first run.
            DeleteDataFiles();
            try
            {
                var firstRun = new SystemSettingsService();
                // The constructor alone creates the file, before any Load or Save.
                Assert.True(File.Exists(Constants.SettingsFile));
                var settings = firstRun.Load();
                Assert.Equal(SystemMode.Unset, settings.SystemMode);
                Assert.Empty(settings.CategorySettings);

                settings.CategorySettings.Add(new CategorySetting(new Category("7", "Patrol"), 30, true));
                settings.OffloadFolder = "/tmp/offload";
                // Saved with SystemMode still Unset.
                firstRun.Save(settings);

                var secondRun = new SystemSettingsService().Load();
                // A new instance loads UserCentric although Unset was saved: loading replaces
                // Unset.
                Assert.Equal(SystemMode.UserCentric, secondRun.SystemMode);
                Assert.Equal("/tmp/offload", secondRun.OffloadFolder);
                // The format is "[category name] N days (Alarm: flag)".
                Assert.Equal("[Patrol] 30 days (Alarm: True)", secondRun.CategorySettings.Single().ToString());
                Assert.Equal("7", secondRun.CategorySettings.Single().Category.Id);
            }
            finally
            {
                DeleteDataFiles();
            }
        }

        [Fact]
        public void UserAndDeviceStoresKeepTheirItemsInTheirFiles()
        {
            DeleteDataFiles();
            try
            {
                // Each call uses a new store, so each item must reach the file for later instances
                // to see it; the second "u1" replaces "Alice".
                new BodyWornUserStore().SetItem("u1", new BodyWornUser("Alice", true));
                new BodyWornUserStore().SetItem("u2", new BodyWornUser("Bob", false));
                new BodyWornUserStore().SetItem("u1", new BodyWornUser("Alice B", true));
                new BodyWornDeviceStore().SetItem("cam1", new BodyWornDevice("Camera 1", true));

                var users = new BodyWornUserStore();
                Assert.True(users.FindItem("u1", out var alice));
                Assert.Equal("Alice B", alice.Name);
                // "cam1" was written to the device store, whose file the user store does not read.
                Assert.False(users.FindItem("cam1", out _));
                // A null key returns false rather than throwing.
                Assert.False(users.FindItem(null, out _));
                // Enumerates key and value pairs: exactly two users, with "u1" present once after
                // its overwrite.
                Assert.Equal(new[] { "u1:True", "u2:False" }, users.Select(p => p.Key + ":" + p.Value.IsEnabled).OrderBy(s => s));

                Assert.True(new BodyWornDeviceStore().FindItem("cam1", out var camera));
                Assert.True(camera.IsEnabled);
                Assert.True(File.Exists(Constants.UserDataFile));
                Assert.True(File.Exists(Constants.DeviceDataFile));
            }
            finally
            {
                DeleteDataFiles();
            }
        }

        [Fact]
        public async Task RecordingStoreTracksClipsUntilTheyAreCompleteAndPurged()
        {
            // A directory of its own, since purging deletes files inside it.
            var directory = Path.Combine(Path.GetTempPath(), "recordings-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                var store = new LocalRecordingDataStore(directory);
                var sources = new UserSourceIdFactory();
                var id = new RecordingId("rec1");
                var start = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
                var videoFile = Path.Combine(directory, "rec1_video.mkv");
                var metadataFile = Path.Combine(directory, "rec1_ContainerMetadata.dat");
                File.WriteAllText(videoFile, "video");
                File.WriteAllText(metadataFile, "metadata");

                var properties = new PropertyCollection("Container");
                properties.AddProperty(KnownProperties.PropNameCategory, "Patrol");
                // The recording must exist before clips are added; its category property is stored
                // with it.
                await store.CreateAsync(id, new RecordingInfo(sources.CreateNew("user1"), properties));
                var videoClip = new MediaClip(id, MediaFileType.MatroskaFile, MediaTypeFlag.Video | MediaTypeFlag.Audio, start, start.AddMinutes(1), 1.5, videoFile);
                var metadataClip = new MediaClip(id, MediaFileType.MetadataXml, MediaTypeFlag.Metadata, start, start.AddMinutes(1), 0, metadataFile);
                await store.AddMediaClipAsync(id, metadataClip);
                // Returns the recording's data after the add, holding both clips; the clips' sizes
                // are 1.5 and 0.
                var data = await store.AddMediaClipAsync(id, videoClip);
                Assert.Equal(2, data.MediaClipList.Count);
                Assert.Equal(1.5, data.SizeMB);

                // The driver finds the clip by its hardware's host name, in another process.
                var driverStore = new LocalRecordingDataStore(directory);
                // "USER1" matches the clip of "user1". The time, 30 seconds in, falls within the
                // one-minute clip, and the clip's Video and Audio flags include Audio, so the
                // video clip is found.
                var found = driverStore.FindMediaClip(sources.Parse("USER1"), start.AddSeconds(30), MediaTypeFlag.Audio);
                Assert.Equal(videoClip, found);
                // Two minutes after start is past the clip's one-minute end, so there is no match.
                Assert.Null(driverStore.FindMediaClip(sources.Parse("user1"), start.AddMinutes(2), MediaTypeFlag.Audio));
                Assert.Null(driverStore.FindMediaClip(sources.Parse("user2"), start.AddSeconds(30), MediaTypeFlag.Audio));
                // A change made through the second instance.
                driverStore.SetStatus(found, MediaTypeFlag.Audio, MediaStatus.Error);

                // The first instance sees the Error status set through the other one.
                var failed = store.Load(id).MediaClipList.Single(c => c.Equals(videoClip));
                Assert.True(failed.IsError);
                // Only the audio status was set, so video stays Pending.
                Assert.Equal(MediaStatus.Pending, failed.VideoStatus);
                Assert.True(store.Load(id).RecordingInfo.Properties.TryGetText(KnownProperties.PropNameCategory, out var category));
                Assert.Equal("Patrol", category);

                // Audio goes back to Pending before the clip is marked complete.
                store.SetStatus(videoClip, MediaTypeFlag.Audio, MediaStatus.Pending);
                store.SetComplete(videoClip);
                Assert.True(store.Load(id).MediaClipList.Single(c => c.Equals(videoClip)).IsComplete);

                // Deletes only the complete video clip's file; the metadata clip is not complete,
                // so its file stays.
                store.PurgeCompleteMediaData(id);
                Assert.False(File.Exists(videoFile));
                Assert.True(File.Exists(metadataFile));
                // The recording is kept while any of its clips is incomplete.
                store.PurgeCompleteRecordings();
                Assert.True(store.Exists(id));

                store.SetComplete(metadataClip);
                // With every clip complete, the recording and its remaining file are removed.
                store.PurgeCompleteRecordings();
                Assert.False(store.Exists(id));
                Assert.Empty(store.GetAllRecordings());
                Assert.False(File.Exists(metadataFile));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void SignalingServerConnectionFileIsSignedAndAChangedOneIsRejected()
        {
            var file = Path.Combine(Path.GetTempPath(), "signal_connection-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                var store = new XmlDataStore<NetworkDeviceConnectionInfo>(file);
                store.Save(new NetworkDeviceConnectionInfo(true, "https://127.0.0.1:8443", "operator", new byte[] { 1, 2, 3 }, "3082010A"));

                var loaded = store.Load();
                Assert.True(loaded.IsEnabled);
                Assert.Equal("operator", loaded.UserName);
                Assert.Equal(new byte[] { 1, 2, 3 }, loaded.EncPassword);
                // Only the encrypted password is stored, so Password loads as null.
                Assert.Null(loaded.Password);

                // Changes a single address in the saved XML, which makes the next Load throw.
                File.WriteAllText(file, File.ReadAllText(file).Replace("127.0.0.1", "127.0.0.2"));
                Assert.Throws<ContentIntegrityCheckException>(() => store.Load());
            }
            finally
            {
                // File.Delete does not throw if the file is missing, so this also covers a Save
                // that wrote nothing.
                File.Delete(file);
            }
        }

        private static void DeleteDataFiles()
        {
            File.Delete(Constants.SettingsFile);
            File.Delete(Constants.UserDataFile);
            // Neither does it here, so the cleanup works whether or not a test created these
            // files.
            File.Delete(Constants.DeviceDataFile);
        }
    }
}
