/*
 * Builds one audio target per configured audio edge zone, pairing the zone's paging source with
 * the cameras its configuration names.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Persistence.Stores.AudioEdgeConfig;
using Telvonex.OptimizerCommon.Services.SpeakerManager.Edge;
using System;
using System.Collections.Generic;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    public class EdgeAudioTargetClient : CgiAudioTargetClient
    {
        public override IList<IAudioTarget> GetAllAudioTargets()
        {
            IAudioEdgeConfigurationService configurationService = new AudioEdgeConfigurationService();
            IAudioEdgeZoneService audioEdgeZoneService = new AudioEdgeZoneService();

            var all = new List<IAudioTarget>();
            try
            {
                var edgeZones = configurationService.GetAllZones();
                foreach (var zone in edgeZones)
                {
                    // Resolve paging source for the zone
                    FQID pagingSource = null;
                    var pagingItem = audioEdgeZoneService.GetPagingSourceItem(zone);
                    if (pagingItem != null)
                    {
                        pagingSource = pagingItem.FQID;
                    }
                    else
                    {
                        // A zone whose paging source item cannot be resolved is left out
                        // altogether, so every target built here has exactly one speaker.
                        continue;
                    }

                    // Resolve camera FQIDs from config GUIDs
                    var cameras = new List<FQID>();
                    var cameraIds = configurationService.GetCamerasForZone(zone);
                    foreach (var camGuidStr in cameraIds)
                    {
                        // Camera ids are stored as GUID strings and looked up as cameras; ids that
                        // no longer resolve are dropped. A string that is not a GUID makes
                        // Guid.Parse throw, which ends the whole loop.
                        var camItem = Configuration.Instance.GetItem(Guid.Parse(camGuidStr), Kind.Camera);
                        if (camItem != null)
                            cameras.Add(camItem.FQID);
                    }

                    all.Add(new EdgeAudioTarget(pagingSource, cameras, zone));
                }
            }
            catch (Exception e)
            {
                // On any failure the error is logged and the targets built before it are still
                // returned, so callers get a partial list instead of an exception.
                Log.Error("Error when creating audio targets from Audio Edge zones.", e);
            }

            return all;
        }
    }
}
