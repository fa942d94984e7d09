/*
 * Carries the HTTP status code of a failed driver response inside an exception and keeps it
 * through serialization. GetObjectData stores the code as an int under the property's name, and
 * the protected constructor reads it back, so both must use the same key and type.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.DriverCommands.Aamp
{
    /// <summary>
    /// The audio manager driver answered with a non-success status code.
    /// </summary>
    [Serializable]
    public class AampDriverResponseException : Exception
    {
        public AampDriverResponseException(string message, HttpStatusCode statusCode)
            : base(message)
        {
            StatusCode = statusCode;
        }

        protected AampDriverResponseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            StatusCode = (HttpStatusCode)info.GetInt32(nameof(StatusCode));
        }

        public HttpStatusCode StatusCode { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(StatusCode), (int)StatusCode);
        }
    }
}
