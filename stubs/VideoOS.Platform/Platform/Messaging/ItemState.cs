// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.Messaging
{
    /// <summary>The state of one item ("Responding", "Not Responding", ...), as the event server reports it.</summary>
    public class ItemState
    {
        public FQID FQID { get; set; }
        public string State { get; set; }
    }
}
