// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;

namespace VideoOS.Platform
{
    [Serializable]
    public class CommunicationMIPException : MIPException
    {
        public CommunicationMIPException(string message)
            : base(message)
        {
        }

        public CommunicationMIPException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
