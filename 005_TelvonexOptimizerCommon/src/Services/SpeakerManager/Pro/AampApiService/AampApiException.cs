/*
 * Defines the exception for failed AAMP API requests. It can carry an error type, an HTTP status
 * code and certificate details next to the message. GetObjectData writes these values into the
 * serialization data along with the base exception data.
 */
using Telvonex.OptimizerCommon.Util.Data;
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService
{
    /// <summary>
    /// Exception thrown when an AAMP API request fails.
    /// </summary>
    [Serializable]
    public class AampApiException : Exception
    {
        public AampApiException()
        {
        }

        public AampApiException(string message) : base(message)
        {
        }

        /// <summary>
        /// When no status code is given, StatusCode stays 0, which matches no HTTP status.
        /// </summary>
        public AampApiException(string message, AampApiErrorType errorType, HttpStatusCode statusCode = 0, CertificateInfo certificateInfo = null) : base(message)
        {
            ErrorType = errorType;
            StatusCode = statusCode;
            CertificateInfo = certificateInfo;
        }

        /// <summary>
        /// Restores the base exception data together with ErrorType, StatusCode and CertificateInfo
        /// from info.
        /// </summary>
        protected AampApiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ErrorType = (AampApiErrorType)info.GetValue("errorType", typeof(AampApiErrorType));
            StatusCode = (HttpStatusCode)info.GetValue("statusCode", typeof(HttpStatusCode));
            CertificateInfo = (CertificateInfo)info.GetValue("certificateInfo", typeof(CertificateInfo));
        }

        public AampApiErrorType ErrorType { get; }
        public HttpStatusCode StatusCode { get; }
        public CertificateInfo CertificateInfo { get; }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // Serialize custom properties
            info.AddValue("errorType", ErrorType);
            // The custom values are stored under fixed keys before the base data is added.
            info.AddValue("statusCode", StatusCode);
            info.AddValue("certificateInfo", CertificateInfo);

            // Call base class method to serialize base properties
            base.GetObjectData(info, context);
        }
    }
}
