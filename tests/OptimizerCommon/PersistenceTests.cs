/*
 * Covers three kinds of store: a signed XML file store, an in-memory object store, and settings
 * and audio configuration services that persist in the VMS. Each VMS test saves through one
 * service instance and reads through a new one. A pass therefore shows the data came back from
 * storage rather than from the saving object.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Persistence;
using Telvonex.OptimizerCommon.Persistence.Stores;
using Telvonex.OptimizerCommon.Persistence.Stores.AudioEdgeConfig;
using Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig;
using VideoOS.Platform;
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    public class PersistenceTests
    {
        /// <summary>
        /// Content whose hash is taken from its user name, so editing the name changes its content
        /// hash.
        /// </summary>
        [DataContract]
        public class Credentials : SignableContent
        {
            [DataMember]
            public string UserName { get; set; }

            protected override int GetContentHash() => UserName.GetHashCode();
        }

        [Fact]
        public void XmlDataStoreSignsOnSaveAndRejectsAChangedFile()
        {
            // A unique temp file name keeps test runs apart.
            var file = Path.Combine(Path.GetTempPath(), "xmlstore-" + Guid.NewGuid() + ".xml");
            var store = new XmlDataStore<Credentials>(file);

            store.Save(new Credentials { UserName = "alice" });
            var loaded = store.Load();

            Assert.Equal("alice", loaded.UserName);
            Assert.True(loaded.HasSignature);
            // The user name is changed in the saved file without saving again, and the next Load
            // must throw.
            File.WriteAllText(file, File.ReadAllText(file).Replace("alice", "mallory"));
            Assert.Throws<ContentIntegrityCheckException>(() => store.Load());
        }

        [Fact]
        public void MemoryObjectStoreKeepsTheSavedObject()
        {
            var store = new MemoryObjectStoreService<SystemUpgradeSettings>();

            // Load on an empty store creates the object and keeps it. Exists then turns true, and
            // later loads return that same instance until Save replaces it.
            Assert.False(store.Exists);
            var created = store.Load();
            Assert.True(store.Exists);
            Assert.Same(created, store.Load());
            var saved = new SystemUpgradeSettings { DisableUpgradeNotifications = true };
            store.Save(saved);
            Assert.Same(saved, store.Load());
        }

        [Fact]
        public void SettingsStoredInTheVmsAreReadBack()
        {
            Vms.Login();

            new SystemUpgradeSettingsStore().Save(new SystemUpgradeSettings { DisableUpgradeNotifications = true });
            Assert.True(new SystemUpgradeSettingsStore().Load().DisableUpgradeNotifications);

            var audio = new AudioEdgeConfigurationService();
            // Resetting first clears zones and cameras left by earlier runs, so the Single lookups
            // below see only this zone.
            audio.ResetAudioEdgeConfiguration();
            var zone = new AudioEdgeZone("zone-1", "Lobby", true, Guid.NewGuid(), false);
            audio.UpdateZoneList(new[] { zone }.ToList());
            audio.AddCameraToZone(zone, "camera-7");

            var reread = new AudioEdgeConfigurationService();
            Assert.True(reread.Exists);
            // A new service instance finds camera-7 in Lobby, so the assignment was stored.
            Assert.Equal("Lobby", reread.GetZonesForCamera("camera-7").Single().Name);
            reread.RemoveCameraFromZone(zone, "camera-7");
            // Removal is also stored, as yet another instance sees no cameras in the zone.
            Assert.Empty(new AudioEdgeConfigurationService().GetCamerasForZone(zone));

            var speaker = new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Speaker);
            var legacy = new AudioConfiguration();
            // A fresh configuration with a single group, whose speaker also leads its one zone.
            legacy.FolderToAudioGroupMap[Guid.NewGuid()] = new AudioGroup { Id = new FQID(speaker.ServerId, Guid.Empty, Guid.NewGuid(), FolderType.UserDefined, Kind.Speaker), Name = "Hall", SpeakerList = { speaker }, ZoneList = { new Zone { Name = "Stage", Leader = speaker } } };
            new AudioConfigurationService().Save(legacy);
            // Read back through the read-only service for the master site. The speaker must come
            // back equal both in the group's list and as the zone leader.
            var readOnly = new AudioConfigurationServiceReadOnly(EnvironmentManager.Instance.MasterSite.ServerId).Load();
            var group = readOnly.FolderToAudioGroupMap.Values.Single();
            Assert.Equal(speaker, group.SpeakerList.Single());
            Assert.Equal(speaker, group.ZoneList.Single().Leader);
            Assert.True(new AudioConfigurationService().IsConfigurationVersionCorrect());
        }
    }
}
