/*
 * Request body for playing audio files once on a set of targets, with every check done in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class OneShotPlayAudioFilesDto
    {
        private static readonly IEnumerable<string> ValidPriorities = new List<string> { "LOW", "MEDIUM", "HIGH" };

        [JsonConstructor]
        public OneShotPlayAudioFilesDto(List<string> fileIds, List<string> targets, string priority, int repeat = 1)
        {
            // Both lists must hold at least one entry; a null or empty list throws
            // ArgumentException before any property is set.
            if (fileIds == null || !fileIds.Any()) throw new ArgumentException("fileIds empty or null");
            FileIds = fileIds;

            if (targets == null || !targets.Any()) throw new ArgumentException("targets empty or null");
            Targets = targets;
            // Priority is matched case-sensitively against LOW, MEDIUM and HIGH.
            if (!ValidPriorities.Contains(priority)) throw new ArgumentException("Invalid priority: " + priority);
            Priority = priority;
            // Repeat is not range-checked, and it defaults to 1 when omitted.
            Repeat = repeat;
        }

        [JsonProperty("fileIds")]
        public List<string> FileIds { get; }

        [JsonProperty("targets")]
        public List<string> Targets { get; }

        [JsonProperty("prio")]
        public string Priority { get; }

        [JsonProperty("repeat")]
        public int Repeat { get; }
    }
}
