/*
 * Gets the type of a notification's CloudEvent in two parses. The notification's event field is
 * itself JSON text, so it is deserialized a second time as a CloudEvent.
 */
using Newtonsoft.Json;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents
{
    /// <summary>
    /// Reads the type of the CloudEvent a notification carries.
    /// </summary>
    internal class EventTypeParserService : IEventTypeParserService
    {
        public EventType Parse(string messageString)
        {
            // Any missing level of the path gives null here.
            var eventText = JsonConvert.DeserializeObject<ReceiveNotifyCloudEvents>(messageString)?.Params?.Notification?.Message?.Data?.Event;
            if (string.IsNullOrEmpty(eventText))
            {
                return EventType.Unknown;
            }

            // An unreadable type or an empty event object gives Unknown.
            return JsonConvert.DeserializeObject<CloudEvent>(eventText)?.ObjectType ?? EventType.Unknown;
        }
    }
}
