// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
namespace VideoOS.Platform.Data
{
    public class Alarm
    {
        public EventHeader EventHeader { get; set; }
        public ushort State { get; set; }
        public string StateName { get; set; }
        public string Description { get; set; }
    }
}
