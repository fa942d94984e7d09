// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.Messaging
{
    /// <summary>One end point connected to the event server, as the WhoAreOnline response lists it.</summary>
    public class EndPointIdentityData
    {
        public EndPointIdentityData(FQID endPointFqid, string identityName)
        {
            EndPointFQID = endPointFqid;
            IdentityName = identityName;
        }

        public FQID EndPointFQID { get; }
        public string IdentityName { get; }
    }
}
