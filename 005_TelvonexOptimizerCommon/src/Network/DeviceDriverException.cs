/*
 * Base exception for device driver failures: DeviceDriver throws it for unreachable devices, 502,
 * 503, 504 and unmapped web errors, and the other driver exceptions derive from it.
 */
using System;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Network
{
    [Serializable]
    public class DeviceDriverException : Exception
    {
        public DeviceDriverException()
        {
        }

        public DeviceDriverException(string message) : base(message)
        {
        }

        public DeviceDriverException(string message, Exception inner)
          : base(message, inner)
        {
        }

        protected DeviceDriverException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
