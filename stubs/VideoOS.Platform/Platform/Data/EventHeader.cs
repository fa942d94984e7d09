// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System;

namespace VideoOS.Platform.Data
{
    public class EventHeader
    {
        public Guid ID { get; set; }
        public string Class { get; set; }
        public string Type { get; set; }
        public DateTime Timestamp { get; set; }
        public string Message { get; set; }
        public string Name { get; set; }
        public EventSource Source { get; set; }
        public ushort Priority { get; set; }
        public string PriorityName { get; set; }
    }
}
