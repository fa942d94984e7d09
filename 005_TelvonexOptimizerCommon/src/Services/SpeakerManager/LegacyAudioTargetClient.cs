/*
 * Turns the legacy audio groups from all servers into audio targets, adding the zones of top-level
 * groups as targets of their own.
 */
using System.Collections.Generic;
using Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig;
using Telvonex.OptimizerCommon.Services.SpeakerManager.Legacy;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    internal class LegacyAudioTargetClient : CgiAudioTargetClient
    {
        public override IList<IAudioTarget> GetAllAudioTargets()
        {
            var groups = LegacySpeakerHelper.GetAudioGroupsFromAllServers();
            
            var targets = new List<IAudioTarget>();

            foreach (var group in groups)
            {
                // Every group becomes a target, whatever its parent.
                targets.Add(new LegacyAudioTarget(group));

                // Process child zones only if this is a top-level group (Parent == empty)
                if (group.Parent == System.Guid.Empty)
                {
                    // Each zone also stays inside its group's target through its leader, so its
                    // speaker shows up both there and in its own target. Zones of child groups get
                    // no target of their own.
                    foreach (var zone in group.ZoneList)
                        targets.Add(new LegacyAudioTarget(zone));
                }
            }

            return targets;
        }
    }
}
