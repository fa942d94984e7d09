/*
 * Holds counters and the connection type for one streaming session. Duration is recomputed on
 * every read as the current UTC time minus SessionStartTime, so it keeps growing.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.Stats
{
    public class SessionStatisticsData
    {
        public int AvgBitrateKbps { get; set; }
        public int ReceivedVideoPackages { get; set; }
        public int MissingPackages { get; set; }
        public int DroppedPackages { get; set; }

        public DateTime SessionStartTime { get; set; }
        public TimeSpan Duration => DateTime.UtcNow - SessionStartTime;
        public string ConnectionType { get; set; }
    }
}
