/*
 * Answers questions about an edge audio zone: the intermediary device's IP, its paging source
 * item, whether it has one, and whether the zone is available.
 */
using Telvonex.OptimizerCommon.Persistence.Stores.AudioEdgeConfig;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Edge
{
    public interface IAudioEdgeZoneService
    {
        string GetIntermediaryAudioDeviceIp(AudioEdgeZone zone);
        Item GetPagingSourceItem(AudioEdgeZone zone);
        bool HasPagingSource(AudioEdgeZone zone);
        bool IsAvailable(AudioEdgeZone zone);
    }
}
