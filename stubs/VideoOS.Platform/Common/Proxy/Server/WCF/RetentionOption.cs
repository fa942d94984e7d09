// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
namespace VideoOS.Common.Proxy.Server.WCF
{
    public class RetentionOption
    {
        public RetentionOptionType RetentionOptionType { get; set; }
        public int RetentionUnits { get; set; }
    }
}
