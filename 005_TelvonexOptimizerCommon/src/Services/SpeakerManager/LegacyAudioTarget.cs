/*
 * Presents a legacy audio group, or a zone within one, as an audio target. A zone is handled
 * through its leader speaker alone, while a group combines its own speakers with the leader of
 * each of its zones.
 */
using Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    internal class LegacyAudioTarget : IAudioTarget
    {
        private readonly AudioGroup audioGroup;

        public LegacyAudioTarget(AudioGroup audioGroup)
        {
            this.audioGroup = audioGroup ?? throw new ArgumentNullException(nameof(audioGroup));
        }

        /// <summary>
        /// Zones use their own GUID; groups use the object id of their Id, and a group with no Id
        /// yields the text of Guid.Empty.
        /// </summary>
        public string Id => audioGroup is Zone zone
            ? zone.IdGuid.ToString()
            : audioGroup.Id?.ObjectId.ToString() ?? Guid.Empty.ToString();

        public string Name => audioGroup.Name;

        /// <summary>
        /// A new list is built on each read. Example: a group with speakers S1 and S2 and zones led
        /// by L1 and L2 gives S1, S2, L1, L2.
        /// </summary>
        public List<FQID> Speakers => audioGroup switch
        {
            Zone zone => new List<FQID> { zone.Leader },
            _ =>  new List<FQID>(audioGroup.SpeakerList).Concat(from zone in audioGroup.ZoneList
                                                                select zone.Leader).ToList()
        };

        public List<FQID> Cameras => audioGroup.CameraList ?? new List<FQID>();

        /// <summary>
        /// A group counts as reachable if any one of its speakers resolves in the configuration.
        /// </summary>
        public bool IsAccessible => audioGroup switch
        {
            Zone zone => Configuration.Instance.GetItem(zone.Leader) != null,
            _ => Speakers.Any(s => Configuration.Instance.GetItem(s) != null)
        };

        /// <summary>
        /// A zone always has exactly one speaker, so it is always standalone; a group is standalone
        /// only if it adds up to one speaker.
        /// </summary>
        public bool IsStandalone => Speakers.Count == 1;

        public bool ShowInSidePanel => audioGroup.ShowInSidePanelList;
    }
}
