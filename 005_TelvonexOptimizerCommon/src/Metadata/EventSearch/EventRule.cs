/*
 * Describes one event filter. An event matches only if it passes every test: the metadata device,
 * the topic, and each source and data condition.
 */
using Telvonex.OptimizerCommon.Util.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Telvonex.OptimizerCommon.Metadata.EventSearch
{
    [Localizable(false)]
    public class EventRule
    {
        /// <summary>
        /// A null condition list or device filter means that test is not applied.
        /// </summary>
        public EventRule(string name, string eventTopic,
            IEnumerable<ICondition> sourceConditions = null,
            IEnumerable<ICondition> dataConditions = null,
            IEnumerable<DeviceId> metadataDeviceFilter = null
        )
        {
            Name = name;
            EventTopic = eventTopic;
            SourceConditions = sourceConditions;
            DataConditions = dataConditions;
            MetadataDeviceFilter = metadataDeviceFilter;
        }

        public string Name { get; private set; }
        public string EventTopic { get; private set; }
        public IEnumerable<DeviceId> MetadataDeviceFilter { get; private set; }
        public IEnumerable<ICondition> SourceConditions { get; private set; }
        public IEnumerable<ICondition> DataConditions { get; private set; }
        /// <summary>
        /// Free slot for caller data. Matching never reads it.
        /// </summary>
        public Object UserData { get; set; }

        /// <summary>
        /// Checks are nested in order: device filter, topic, source conditions, data conditions.
        /// The first failure returns false.
        /// </summary>
        public bool Match(SimpleEvent simpleEvent, DeviceId metadataDeviceId)
        {
            if (MetadataDeviceFilter == null || MetadataDeviceFilter.Contains(metadataDeviceId))
            {
                // Events whose PropertyOperation is "Initialized" never match, even when the topic
                // is equal.
                if (simpleEvent.PropertyOperation != "Initialized" && simpleEvent.Topic == EventTopic)
                {
                    // Every condition must find at least one matching item. An empty list passes,
                    // because All over no elements is true.
                    if (SourceConditions == null || SourceConditions.All(s => s.MatchAny(simpleEvent.Source)))
                    {
                        if (DataConditions == null || DataConditions.All(d => d.MatchAny(simpleEvent.Data)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
