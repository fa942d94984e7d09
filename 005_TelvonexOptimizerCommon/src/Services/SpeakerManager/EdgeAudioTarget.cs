/*
 * Presents one audio edge zone as an audio target whose speaker list holds at most its paging
 * source and whose camera list is never null.
 */
using Telvonex.OptimizerCommon.Persistence.Stores.AudioEdgeConfig;
using Telvonex.OptimizerCommon.Services.SpeakerManager.Edge;
using System.Collections.Generic;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    public class EdgeAudioTarget : IAudioTarget
    {
        private readonly AudioEdgeZone edgeZone;

        public EdgeAudioTarget(FQID pagingSource, List<FQID> cameras, AudioEdgeZone edgeZone)
        {
            this.edgeZone = edgeZone;
            Cameras = cameras ?? new List<FQID>();
            // A null paging source gives an empty speaker list rather than a list holding null.
            Speakers = pagingSource == null ? new List<FQID>() : new List<FQID> { pagingSource };
        }

        public string Id => edgeZone.Id;

        public string Name => edgeZone.Name;

        public List<FQID> Speakers { get; }

        public List<FQID> Cameras { get; }

        /// <summary>
        /// Builds a new AudioEdgeZoneService and asks it again on each read, so the value can
        /// change between reads.
        /// </summary>
        public bool IsAccessible => new AudioEdgeZoneService().IsAvailable(edgeZone);

        public bool IsStandalone => edgeZone.IsStandalone;

        public bool ShowInSidePanel => true;
    }
}
