using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.EventCloudData;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.CloudEvent
{
    /// <summary>
    /// A live-stream event of a camera: the camera (LiveTargetId, the WebRTC target), the stream
    /// session, and the user who wears the camera (DeviceId, DeviceName: the body-worn user).
    /// </summary>
    public class LiveStreamEvent
    {
        public LiveStreamEvent(LiveStreamEventType eventType, string subject, string sessionId, string bearerId, string bearerName)
        {
            EventType = eventType;
            LiveTargetId = subject;
            LiveSessionId = sessionId;
            DeviceId = bearerId;
            DeviceName = bearerName;
        }

        public LiveStreamEventType EventType { get; }

        public string LiveTargetId { get; }

        public string LiveSessionId { get; }

        public string DeviceId { get; }

        public string DeviceName { get; }
    }
}
