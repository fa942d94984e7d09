// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System;

namespace VideoOS.Common.Proxy.Server.WCF
{
    /// <summary>Marked data (an evidence lock) on devices.</summary>
    public class MarkedData
    {
        public Guid Id { get; set; }
        public Guid[] DeviceIds { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime TagTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Reference { get; set; }
        public string Header { get; set; }
        public string Description { get; set; }
        public int Priority { get; set; }
        public DateTime RetentionExpire { get; set; }
        public RetentionOption RetentionOption { get; set; }
    }
}
