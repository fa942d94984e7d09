/*
 * Presents an audio pro zone as an audio target that always shows in the side panel and always
 * reports itself accessible, with speaker and camera lists that are never null.
 */
using Telvonex.OptimizerCommon.Persistence.Stores.AudioProConfig;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    internal class ProAudioTarget : IAudioTarget
    {
        [Localizable(false)]
        private const string DeviceZoneIdPrefix = "dev";

        private readonly AudioProZone proZone;

        public ProAudioTarget(AudioProZone proZone, List<FQID> speakers, List<FQID> cameras)
        {
            this.proZone = proZone ?? throw new ArgumentNullException(nameof(proZone));
            Speakers = speakers ?? new List<FQID>();
            Cameras = cameras ?? new List<FQID>();
        }

        public string Id => proZone.Id;

        public string Name => proZone.Name;

        public List<FQID> Speakers { get; }

        public List<FQID> Cameras { get; }

        public bool ShowInSidePanel { get; } = true;

        public bool IsAccessible { get; } = true;

        /// <summary>
        /// Zones whose id starts with "dev" count as standalone. Example: an id of "dev5" is
        /// standalone, while "zone5" is not.
        /// </summary>
        public bool IsStandalone => proZone.Id.StartsWith(DeviceZoneIdPrefix);

        /// <summary>
        /// Hands the wrapped zone to other code in the same assembly.
        /// </summary>
        internal AudioProZone UnderlyingProZone => proZone;
    }
}
