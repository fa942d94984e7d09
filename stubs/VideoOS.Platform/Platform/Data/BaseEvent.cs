// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
namespace VideoOS.Platform.Data
{
    /// <summary>An event the event server indicates (NewEventIndication).</summary>
    public class BaseEvent
    {
        public EventHeader EventHeader { get; set; }
    }
}
