/*
 * Pairs an analytics application type with the event topic it emits and its filter definitions;
 * the searcher compares topics exactly against EventTopic to pick the type.
 */
using System.Collections.Generic;

namespace Telvonex.OptimizerCommon.Metadata.EventSearch.Acap
{
    public class AcapDefinition
    {
        /// <summary>
        /// Copies references only, so the copy and the source share one FilterDefinitions list and
        /// a change to it shows in both.
        /// </summary>
        public AcapDefinition(AcapDefinition acapDefinition)
        {
            AcapType = acapDefinition.AcapType;
            EventTopic = acapDefinition.EventTopic;
            FilterDefinitions = acapDefinition.FilterDefinitions;
        }

        public AcapDefinition(AcapType acapType, string eventTopic, List<IAcapFilterDefinition> filterDefinitions)
        {
            AcapType = acapType;
            EventTopic = eventTopic;
            FilterDefinitions = filterDefinitions;
        }

        public AcapType AcapType { get; }

        public string EventTopic { get; }

        public List<IAcapFilterDefinition> FilterDefinitions { get; }
    }
}
