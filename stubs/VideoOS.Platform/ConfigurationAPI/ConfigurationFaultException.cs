// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System.Runtime.Serialization;

namespace VideoOS.ConfigurationAPI
{
    /// <summary>Details of the faults (FaultException&lt;T&gt;) the configuration service raises.</summary>
    public class ConfigurationFaultException
    {
        [DataContract]
        public class UnauthorizedAccessFault
        {
            [DataMember]
            public string Message { get; set; }
        }

        [DataContract]
        public class ServerExceptionFault
        {
            [DataMember]
            public string Message { get; set; }
        }

        [DataContract]
        public class ArgumentExceptionFault
        {
            [DataMember]
            public string Message { get; set; }
        }
    }
}
