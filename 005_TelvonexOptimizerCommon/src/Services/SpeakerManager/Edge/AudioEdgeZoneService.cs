/*
 * Answers questions about an audio edge zone's paging source: whether one is configured, which
 * speaker item it resolves to, whether that device is enabled and reporting OK, and which IP
 * address reaches it. The item and IP lookups both prefer transmit sources over media-clip
 * sources.
 */
using System.Linq;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Persistence.Stores.AudioEdgeConfig;
using Telvonex.OptimizerCommon.Util.DeviceState;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Edge
{
    public class AudioEdgeZoneService : IAudioEdgeZoneService
    {
        public bool HasPagingSource(AudioEdgeZone zone)
        {
            return zone.TransmitPagingSources.Any() || zone.MediaClipPagingSources.Any();
        }

        public bool IsAvailable(AudioEdgeZone zone)
        {
            var pagingSource = GetPagingSourceItem(zone);
            if (pagingSource != null)
            {
                var deviceStateService = new DeviceStateService();
                // Only this source's state is requested and is matched by ObjectId; a disabled
                // device or any status other than OK gives false.
                var deviceState = deviceStateService.GetStatesForFqids(new[] { pagingSource.FQID }.ToList(), true)
                    .FirstOrDefault(ds => pagingSource.FQID.ObjectId == ds.Fqid.ObjectId);
                if (!deviceState.IsDisabled)
                {
                    if (deviceState.DeviceStatus.Equals(DeviceStatus.OK))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public Item GetPagingSourceItem(AudioEdgeZone zone)
        {
            try
            {
                // Tries the first transmit source as a speaker and, if that returns null, the
                // first media-clip source; any exception is logged and turns into null.
                return Configuration.Instance.GetItem(zone.TransmitPagingSources.FirstOrDefault(), Kind.Speaker) ??
                       Configuration.Instance.GetItem(zone.MediaClipPagingSources.FirstOrDefault(), Kind.Speaker);
            }
            catch (System.Exception ex)
            {
                Log.Error("Error getting item from Configuration Instance.", ex);
                return null;
            }
        }

        public string GetIntermediaryAudioDeviceIp(AudioEdgeZone zone)
        {
            if (HasPagingSource(zone))
            {
                // The transmit IP is used unless it is null or empty; otherwise the first
                // media-clip IP is returned, and that one may be null too.
                var transmitPagingSourcesIp = zone.TransmitPagingSourcesIps.FirstOrDefault();
                if (!string.IsNullOrEmpty(transmitPagingSourcesIp))
                {
                    return transmitPagingSourcesIp;
                }
                else
                {
                    return zone.MediaClipPagingSourcesIps.FirstOrDefault();
                }
            }

            return null;
        }
    }
}
