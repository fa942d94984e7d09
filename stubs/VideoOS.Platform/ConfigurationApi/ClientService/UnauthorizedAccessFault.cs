// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System.Runtime.Serialization;

namespace VideoOS.ConfigurationApi.ClientService
{
    [DataContract]
    public class UnauthorizedAccessFault
    {
        [DataMember]
        public string Message { get; set; }
    }
}
