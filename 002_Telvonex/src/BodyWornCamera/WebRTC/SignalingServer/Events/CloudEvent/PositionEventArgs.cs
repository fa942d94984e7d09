/*
 * Carries one position report of a camera during a live stream. The identifiers are mapped in the
 * same way as in LiveStreamEvent.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.CloudEvent
{
    /// <summary>
    /// A position of a camera during a live stream.
    /// </summary>
    public class PositionEventArgs : EventArgs
    {
        /// <summary>
        /// The event subject becomes LiveTargetId and the bearer id and name become DeviceId and
        /// DeviceName. Time, latitude and longitude are stored as given.
        /// </summary>
        public PositionEventArgs(string subject, string sessionId, string bearerId, string bearerName, DateTime time, double latitude, double longitude)
        {
            LiveTargetId = subject;
            LiveSessionId = sessionId;
            DeviceId = bearerId;
            DeviceName = bearerName;
            Time = time;
            Latitude = latitude;
            Longitude = longitude;
        }

        public string LiveTargetId { get; }

        public string LiveSessionId { get; }

        public string DeviceId { get; }

        public string DeviceName { get; }

        public DateTime Time { get; }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}
