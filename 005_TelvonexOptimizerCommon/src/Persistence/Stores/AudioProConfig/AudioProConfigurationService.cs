/*
 * Keeps the audio manager settings in one item store. Every change goes through Update, which
 * loads a fresh copy, applies the change and saves the whole configuration. All members except
 * Exists and the reset pass the version check in Load first, so they throw
 * IncompatibleVersionException on an unsupported stored version. Getters return the loaded lists,
 * so editing a returned list changes nothing stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioProConfig
{
    /// <summary>
    /// The audio manager's sites, zones and clips and the cameras related to each zone, stored in the VMS.
    /// </summary>
    public class AudioProConfigurationService : IAudioProConfigurationService
    {
        private readonly MilestoneItemStoreService<AudioProConfiguration> configurationService =
            new MilestoneItemStoreService<AudioProConfiguration>(new Guid("5E0B7A34-2C1F-4D7E-9B41-3F6A2D8C1E57"));

        public bool Exists => configurationService.Exists;

        public IList<AudioProSite> Sites => Load().Sites;

        public IList<AudioProZone> Zones
        {
            get { return Load().Zones; }
            // ToList copies the given list, so later changes to the caller's list are not saved.
            set { Update(c => c.Zones = value.ToList()); }
        }

        public IList<AudioProAudioFile> AudioFiles
        {
            get { return Load().AudioFiles; }
            set { Update(c => c.AudioFiles = value.ToList()); }
        }

        public void AddOrUpdateSite(AudioProSite newSite)
        {
            Update(c =>
            {
                // Removing any site with the same id first turns this into a replace; the new site
                // goes at the end of the list.
                c.Sites.RemoveAll(s => s.Id == newSite.Id);
                c.Sites.Add(newSite);
            });
        }

        public void RemoveSite(AudioProSite siteId)
        {
            // Matches by Id only, so any site object carrying that id removes the stored one.
            Update(c => c.Sites.RemoveAll(s => s.Id == siteId.Id));
        }

        public void AddCameraToZone(AudioProZone zone, string cameraId)
        {
            Update(c =>
            {
                if (c.CameraRelations.TryGetValue(cameraId, out var zones))
                {
                    // Adding the same zone twice keeps both entries, but GetCameraIdsForZone still
                    // lists the camera once.
                    zones.Add(zone.Id);
                }
                else
                {
                    c.CameraRelations.Add(cameraId, new List<string> { zone.Id });
                }
            });
        }

        public void RemoveCameraFromZone(AudioProZone zone, string cameraId)
        {
            Update(c =>
            {
                if (c.CameraRelations.TryGetValue(cameraId, out var zones))
                {
                    zones.RemoveAll(z => z == zone.Id);
                    // A camera left with no zones is removed from the map, so an absent camera and
                    // one with no zones mean the same.
                    if (!zones.Any())
                    {
                        c.CameraRelations.Remove(cameraId);
                    }
                }
            });
        }

        public IList<string> GetCameraIdsForZone(AudioProZone zone)
        {
            return Load().CameraRelations.Where(r => r.Value.Contains(zone.Id)).Select(r => r.Key).ToList();
        }

        public IList<AudioProZone> GetZonesForCamera(string cameraId)
        {
            var configuration = Load();
            // Zone ids with no matching zone in Zones are skipped, and the result keeps the order
            // of Zones.
            return configuration.CameraRelations.TryGetValue(cameraId, out var zoneIds)
                ? configuration.Zones.Where(z => zoneIds.Contains(z.Id)).ToList()
                : new List<AudioProZone>();
        }

        public void ResetAudioProConfiguration()
        {
            // Saves a new empty configuration without loading first, so it also replaces a stored
            // version that Load would reject.
            configurationService.Save(new AudioProConfiguration());
        }

        private void Update(Action<AudioProConfiguration> change)
        {
            var configuration = Load();
            change(configuration);
            configurationService.Save(configuration);
        }

        [System.ComponentModel.Localizable(false)]
        private AudioProConfiguration Load()
        {
            var configuration = configurationService.Load();
            // Against 1.0, a stored 1.3 or 2.0 throws, 1.0 loads, and 0.9 throws because its major
            // differs.
            if (configuration.Version > AudioProConfiguration.CurrentVersion ||
                configuration.Version.Major != AudioProConfiguration.CurrentVersion.Major)
            {
                throw new IncompatibleVersionException("AudioProConfiguration version " + configuration.Version.ToString(2) +
                    " not supported by this client (" + AudioProConfiguration.CurrentVersion.ToString(2) + ")");
            }

            return configuration;
        }
    }
}
