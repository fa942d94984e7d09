/*
 * Raised by DeviceDriver for any HTTP 401 other than the forced-Digest case, meaning the device
 * refused the supplied account; every constructor only forwards to DeviceDriverException.
 */
using System;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Network
{
  [Serializable]
  public class AuthorizationException : DeviceDriverException
  {
    public AuthorizationException()
    {
    }

    public AuthorizationException(string message) : base(message)
    {
    }

    public AuthorizationException(
      string message,
      System.Exception inner) : base(message, inner)
    {
    }

    protected AuthorizationException(
      SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
    }
  }
}
