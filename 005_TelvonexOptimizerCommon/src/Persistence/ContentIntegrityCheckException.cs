/*
 * Defines the exception that SignableContent.ValidateIntegrity throws when a signature is missing
 * or does not match the content.
 */
using System;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence
{
    [Serializable]
    public class ContentIntegrityCheckException : Exception
    {
        public ContentIntegrityCheckException()
        {
        }

        public ContentIntegrityCheckException(string message)
            : base(message)
        {
        }

        public ContentIntegrityCheckException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that lets the [Serializable] runtime rebuild the exception
        /// from stored data.
        /// </summary>
        protected ContentIntegrityCheckException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
