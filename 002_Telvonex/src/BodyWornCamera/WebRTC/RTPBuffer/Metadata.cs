/*
 * Holds one timestamped metadata string and its target id. Only the NewSession flag can change
 * after construction; it marks the first entry after a session start.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.RTPBuffer
{
    public class Metadata
    {
        public Metadata(DateTime time, string data, string targetId, bool newSession = false)
        {
            this.Time = time;
            this.Data = data;
            this.TargetId = targetId;
            this.NewSession = newSession;
        }

        public DateTime Time { get; }
        public string Data { get; } 
        public string TargetId { get; }
        public bool NewSession { get; set; }
    }
}
