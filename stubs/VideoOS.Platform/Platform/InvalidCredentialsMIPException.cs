// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;

namespace VideoOS.Platform
{
    [Serializable]
    public class InvalidCredentialsMIPException : MIPException
    {
        public InvalidCredentialsMIPException(string message)
            : base(message)
        {
        }

        public InvalidCredentialsMIPException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
