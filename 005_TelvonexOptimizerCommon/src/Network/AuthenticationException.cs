/*
 * Raised by DeviceDriver when a device answers 401 while ForceDigest is set and its challenge
 * offers no Digest; every constructor only forwards to DeviceDriverException.
 */
using System;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Network
{
  [Serializable]
  public class AuthenticationException : DeviceDriverException
  {
    public AuthenticationException()
    {
    }

    public AuthenticationException(string message) : base(message)
    {
    }

    public AuthenticationException(string message, System.Exception inner) : base(message, inner)
    {
    }

    protected AuthenticationException(
      SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
    }
  }
}
