/*
 * Raised by DeviceDriver when a device answers 302 Found, since requests are sent with automatic
 * redirects turned off; every constructor only forwards to DeviceDriverException.
 */
using System;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Network
{
    [Serializable]
    public class RedirectionException : DeviceDriverException
    {
        public RedirectionException()
        {
        }

        public RedirectionException(string message) : base(message)
        {
        }

        public RedirectionException(string message, System.Exception inner) : base(message, inner)
        {
        }

        protected RedirectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
