/*
 * Keeps AudioEdge zones and camera-to-zone links in a single AudioEdgeConfiguration object held in
 * one fixed item of the item store. Each public method loads the whole object and reads or changes
 * it, and the methods that change it save the whole object back, so nothing is cached between
 * calls. Loading also logs a newly seen version and rejects stored versions this client cannot
 * read.
 */
using Telvonex.LoggerRegistryConfig;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioEdgeConfig
{
    public class AudioEdgeConfigurationService : IAudioEdgeConfigurationService
    {
        private readonly MilestoneItemStoreService<AudioEdgeConfiguration> configurationService = 
            new MilestoneItemStoreService<AudioEdgeConfiguration>(new Guid("10492181-BEF0-498C-99C6-D22B1E8BE9BF"));

        public bool Exists => configurationService.Exists;

        public void UpdateZoneList(List<AudioEdgeZone> zones)
        {
            var cfg = LoadAudioEdgeConfiguration();
            cfg.Zones.Clear();
            // The zone list is replaced wholesale; CameraRelations is left untouched, so links to
            // zone ids no longer in the list remain.
            cfg.Zones.AddRange(zones);

            SaveAudioEdgeConfiguration(cfg);
        }

        public IList<AudioEdgeZone> GetAllZones()
        {
            return LoadAudioEdgeConfiguration().Zones;
        }

        public void AddCameraToZone(AudioEdgeZone zone, string cameraId)
        {
            var cfg = LoadAudioEdgeConfiguration();
            if (cfg.CameraRelations.TryGetValue(cameraId, out List<string> zones))
            {
                // There is no duplicate check: adding the same zone twice stores its id twice, and
                // RemoveCameraFromZone later removes every copy.
                zones.Add(zone.Id);
            }
            else
            {
                cfg.CameraRelations.Add(cameraId, new List<string> { zone.Id });
            }

            SaveAudioEdgeConfiguration(cfg);
        }

        public void RemoveCameraFromZone(AudioEdgeZone zone, string cameraId)
        {
            var cfg = LoadAudioEdgeConfiguration();
            if (cfg.CameraRelations.TryGetValue(cameraId, out List<string> zones))
            {
                zones.RemoveAll(z => z.Equals(zone.Id));
                if (!zones.Any())
                {
                    // A camera whose last zone is removed loses its key, so this path leaves no
                    // empty lists in CameraRelations.
                    cfg.CameraRelations.Remove(cameraId);
                }

                // Nothing is saved when the camera had no entry.
                SaveAudioEdgeConfiguration(cfg);
            }
        }

        public IEnumerable<string> GetCamerasForZone(AudioEdgeZone zone)
        {
            // The query is evaluated lazily over the configuration loaded here, and zones are
            // matched by Id only.
            return LoadAudioEdgeConfiguration().CameraRelations
                .Where(r => r.Value.Any(v => v.Equals(zone.Id)))
                .Select(r => r.Key);
        }

        public IList<AudioEdgeZone> GetZonesForCamera(string cameraId)
        {
            var cfg = LoadAudioEdgeConfiguration();

            var zones = new List<AudioEdgeZone>();
            if (cfg.CameraRelations.TryGetValue(cameraId, out var zonesReferences) &&
                zonesReferences != null)
            {
                // Ids with no matching zone in Zones are dropped, and the result follows the order
                // of Zones, not the order of the stored ids.
                zones.AddRange(cfg.Zones
                    .Where(z => zonesReferences.Any(r => r == z.Id))
                    .ToList());
            }

            return zones;
        }

        public bool GetLegacyAudioEdgeMode()
        {
            var configuration = LoadAudioEdgeConfiguration();
            return configuration.IsAudioEdgeMode;
        }

        public void ResetAudioEdgeConfiguration()
        {
            // Overwrites everything with a fresh object: no zones, no relations, the current
            // version and the prompt flag cleared.
            configurationService.Save(new AudioEdgeConfiguration { IsAudioEdgeMode = true });
        }

        private void SaveAudioEdgeConfiguration(AudioEdgeConfiguration configuration)
        {
            configurationService.Save(configuration);
        }

        [System.ComponentModel.Localizable(false)]
        private AudioEdgeConfiguration LoadAudioEdgeConfiguration()
        {
            var cfg = configurationService.Load();
            if (!cfg.Version.Equals(loggedAudioEdgeConfigurationVersion))
            {
                // Not logged every time, to not become to expensive
                loggedAudioEdgeConfigurationVersion = cfg.Version;
                Log.Debug("Loaded AudioEdgeConfiguration (version " + cfg.Version.ToString(2) + ")");
            }

            // With CurrentVersion 1.0, a stored 1.2 fails as newer and 0.9 fails on the major
            // number; only versions with major 1 and not above 1.0 load.
            if (cfg.Version > AudioEdgeConfiguration.CurrentVersion ||
                cfg.Version.Major != AudioEdgeConfiguration.CurrentVersion.Major)
            {
                throw new IncompatibleVersionException("AudioEdgeConfiguration version " + cfg.Version.ToString(2) +
                    " not supported by this client (" + AudioEdgeConfiguration.CurrentVersion.ToString(2));
            }

            return cfg;
        }

        /// <summary>
        /// This field is static, so it is shared by all instances; it only limits how often the
        /// version is logged.
        /// </summary>
        private static Version loggedAudioEdgeConfigurationVersion;
    }
}
