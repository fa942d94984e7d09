/*
 * Exception type for driver management failures, with the standard constructors for a message, an
 * inner exception, and runtime deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCameraService.Management
{
    [Serializable()]
    public class DriverManagementException : Exception
    {
        public DriverManagementException()
        {

        }
        public DriverManagementException(string message)
            : base(message)
        {
        }

        public DriverManagementException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Runtime serialization uses this constructor to rebuild the exception, so keep it
        /// alongside the Serializable attribute.
        /// </summary>
        protected DriverManagementException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
