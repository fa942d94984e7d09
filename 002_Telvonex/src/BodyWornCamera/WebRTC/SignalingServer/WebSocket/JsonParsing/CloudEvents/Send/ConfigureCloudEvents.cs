/*
 * Builds the events:configure request that subscribes to the event data stream. The topic list is
 * derived from the EventType enum, so it follows that enum without a separate list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Send
{
    /// <summary>
    /// The subscription request of the event data stream: one filter per event type the client
    /// handles.
    /// </summary>
    internal class ConfigureCloudEvents
    {
        /// <summary>
        /// Reflects over EventType's public static fields, which are its members, and reads each
        /// member's EnumMember value. Values that start with "com." each become one topic filter.
        /// Members without such a value, such as Unknown, are left out, and a new member with a
        /// "com." value is subscribed without further changes.
        /// </summary>
        public ConfigureCloudEvents()
        {
            // A new GUID for every request object.
            Context = Guid.NewGuid().ToString();
            Params = new ConfigureParams
            {
                EventFilterList = typeof(EventType).GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Select(field => field.GetCustomAttribute<EnumMemberAttribute>()?.Value)
                    .Where(topic => topic != null && topic.StartsWith("com.", StringComparison.Ordinal))
                    .Select(topic => new EventFilter { TopicFilter = topic })
                    .ToList()
            };
        }

        [JsonProperty("apiVersion")]
        public string ApiVersion { get; set; } = "1.0";

        [JsonProperty("context")]
        public string Context { get; set; }

        [JsonProperty("method")]
        public string Method { get; set; } = "events:configure";

        [JsonProperty("params")]
        public ConfigureParams Params { get; set; }

        internal class ConfigureParams
        {
            [JsonProperty("eventFilterList")]
            public List<EventFilter> EventFilterList { get; set; }
        }

        internal class EventFilter
        {
            [JsonProperty("topicFilter")]
            public string TopicFilter { get; set; }
        }
    }
}
