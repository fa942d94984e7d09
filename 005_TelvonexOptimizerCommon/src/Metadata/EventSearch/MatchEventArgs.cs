/*
 * Carries one reported match to OnMatch handlers: time, metadata item, topic, data and source
 * items, matched rule, and the caller's cookie.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.EventSearch
{
    public class MatchEventArgs : EventArgs
    {
        public MatchEventArgs(long? id, DateTime timestamp, Item metadataItem, string eventTopic,
            List<SimpleItem> simpleItems, List<SimpleItem> sourceItems, EventRule matchedRule, object cookie)
        {
            // SendMatch passes a null id unless its caller supplies one.
            Id = id;
            Timestamp = timestamp;
            MetadataItem = metadataItem;
            EventTopic = eventTopic;
            SimpleItems = simpleItems;
            SourceItems = sourceItems;
            // Null when the searcher had no rules and reported every event.
            MatchedRule = matchedRule;
            Cookie = cookie;
        }

        public long? Id { get; }
        public DateTime Timestamp { get; }
        public Item MetadataItem { get; }
        public string EventTopic { get; }
        public List<SimpleItem> SimpleItems { get; }
        public List<SimpleItem> SourceItems { get; }
        public EventRule MatchedRule { get; }
        public object Cookie { get; }
    }
}
