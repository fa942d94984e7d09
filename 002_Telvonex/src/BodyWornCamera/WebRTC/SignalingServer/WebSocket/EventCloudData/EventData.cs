/*
 * Reduces a received CloudEvent to flat fields: type, subject, session, bearer, and for position
 * events time and coordinates. These are the fields the live-stream and position event arguments
 * take.
 */
using System;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.EventCloudData
{
    /// <summary>
    /// A cloud event reduced to what the live-stream and position events carry.
    /// </summary>
    internal class EventData
    {
        public EventData(LiveStreamEventType eventType, string subject, string sessionId, string bearerId, string bearerName)
        {
            EventType = eventType;
            Subject = subject;
            SessionId = sessionId;
            BearerId = bearerId;
            BearerName = bearerName;
        }

        /// <summary>
        /// With null data the strings are null, and Time, Lat and Lon keep their defaults
        /// (DateTime.MinValue, 0, 0).
        /// </summary>
        public EventData(LiveStreamEventType eventType, string subject, CloudEventData data)
            : this(eventType, subject, data?.SessionId, data?.BearerId, data?.BearerName)
        {
            if (data != null)
            {
                Time = data.Time;
                Lat = data.Latitude;
                Lon = data.Longitude;
            }
        }

        public LiveStreamEventType EventType { get; }

        public string Subject { get; }

        public string SessionId { get; }

        public string BearerId { get; }

        public string BearerName { get; }

        public DateTime Time { get; }

        public double Lat { get; }

        public double Lon { get; }
    }
}
