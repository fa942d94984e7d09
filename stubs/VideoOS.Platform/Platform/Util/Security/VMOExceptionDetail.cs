// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System.Runtime.Serialization;

namespace VideoOS.Platform.Util.Security
{
    [DataContract]
    public class VMOExceptionDetail
    {
        [DataMember]
        public string Message { get; set; }
    }
}
