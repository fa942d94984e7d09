/*
 * Maps the envelope of an event data stream notification. Only the nested event string is read by
 * EventTypeParserService, which then parses that string as a CloudEvent.
 */
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive
{
    /// <summary>
    /// A notification of the event data stream: params.notification.message.data.event holds the
    /// CloudEvent as JSON text.
    /// </summary>
    internal class ReceiveNotifyCloudEvents
    {
        [JsonProperty("apiVersion")]
        public string ApiVersion { get; set; }

        [JsonProperty("method")]
        public EventMethod Method { get; set; }

        [JsonProperty("params")]
        public NotifyParams Params { get; set; }

        internal class NotifyParams
        {
            [JsonProperty("notification")]
            public Notification Notification { get; set; }
        }

        internal class Notification
        {
            [JsonProperty("topic")]
            public string Topic { get; set; }

            [JsonProperty("message")]
            public NotificationMessage Message { get; set; }
        }

        internal class NotificationMessage
        {
            [JsonProperty("data")]
            public NotificationData Data { get; set; }
        }

        internal class NotificationData
        {
            /// <summary>
            /// A string holding JSON, not a nested object, which is why it needs its own
            /// deserialize step.
            /// </summary>
            [JsonProperty("event")]
            public string Event { get; set; }
        }
    }
}
