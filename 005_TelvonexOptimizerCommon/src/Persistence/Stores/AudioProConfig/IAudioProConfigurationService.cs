/*
 * Stored pro audio configuration: sites, zones and audio files, with cameras linked to zones by
 * string id. Sites can only be changed through AddOrUpdateSite and RemoveSite, while Zones and
 * AudioFiles can be replaced as whole lists.
 */
using System.Collections.Generic;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioProConfig
{
    public interface IAudioProConfigurationService
    {
        bool Exists { get; }

        IList<AudioProSite> Sites { get; }

        IList<AudioProZone> Zones { get; set; }

        IList<AudioProAudioFile> AudioFiles { get; set; }

        void AddOrUpdateSite(AudioProSite newSite);

        void RemoveSite(AudioProSite siteId);

        void AddCameraToZone(AudioProZone zone, string cameraId);

        void RemoveCameraFromZone(AudioProZone zone, string cameraId);

        IList<string> GetCameraIdsForZone(AudioProZone zone);

        IList<AudioProZone> GetZonesForCamera(string cameraId);

        void ResetAudioProConfiguration();
    }
}
