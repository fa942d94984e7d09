/*
 * Edge audio settings: the zone list, the links between zones and cameras, which can be read in
 * both directions, a legacy mode flag and a reset. Cameras are referred to by string id.
 */
using System.Collections.Generic;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioEdgeConfig
{
    public interface IAudioEdgeConfigurationService
    {
        void UpdateZoneList(List<AudioEdgeZone> zones);

        IList<AudioEdgeZone> GetAllZones();

        void AddCameraToZone(AudioEdgeZone zone, string cameraId);

        void RemoveCameraFromZone(AudioEdgeZone zone, string cameraId);

        IEnumerable<string> GetCamerasForZone(AudioEdgeZone zone);

        IList<AudioEdgeZone> GetZonesForCamera(string cameraId);

        bool GetLegacyAudioEdgeMode();

        void ResetAudioEdgeConfiguration();
    }
}
