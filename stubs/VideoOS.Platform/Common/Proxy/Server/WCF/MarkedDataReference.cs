// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System;

namespace VideoOS.Common.Proxy.Server.WCF
{
    public class MarkedDataReference
    {
        public string Reference { get; set; }
        public bool Unique { get; set; }

        public override string ToString() => Reference;
    }
}
