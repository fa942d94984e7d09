/*
 * Carries a SecureConnectionError code along with the usual exception data. Message turns each
 * known code into fixed text, and GetObjectData together with the protected constructor keep the
 * code through binary serialization.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    [Serializable]
    [Localizable(false)]
    public class SecureConnectionException : Exception
    {
        public SecureConnectionException(SecureConnectionError errorType)
        {
            ErrorType = errorType;
        }

        /// <summary>
        /// The base message is set to empty, so the text a caller sees comes from the switch in
        /// Message, chosen by errorType.
        /// </summary>
        public SecureConnectionException(SecureConnectionError errorType, Exception inner) : base(string.Empty, inner)
        {
            ErrorType = errorType;
        }

        /// <summary>
        /// The string constructors leave ErrorType at the enum's zero value, so Message uses
        /// whichever case matches that value.
        /// </summary>
        public SecureConnectionException(string message) : base(message)
        {
        }

        public SecureConnectionException(string message, Exception inner) : base(message, inner)
        {
        }          

        protected SecureConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Reads the value that GetObjectData stored under the same key, so the two key strings
            // must stay identical.
            ErrorType = (SecureConnectionError)info.GetValue("ErrorType", typeof(SecureConnectionError));
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public override string Message
        {
            get
            {
                switch (ErrorType)
                {
                    case SecureConnectionError.AccessDenied:
                        return "Access was denied";
                    case SecureConnectionError.AuthenticationFailure:
                        return "Authentication failed";
                    case SecureConnectionError.ServerNotAvailable:
                        return "Server not available";
                    case SecureConnectionError.ServerNotInstalled:
                        return "Server not installed";
                    case SecureConnectionError.UnsupportedVMSVersion:
                        return "Unsupported VMS version";
                    case SecureConnectionError.GenericError:
                        // Only GenericError shows the text passed to a string constructor.
                        return base.Message; // Uses the default message from exception.
                    default:
                        // A code with no fixed text is shown by its enum name, for example "Error
                        // code: " followed by that name.
                        return string.Format("Error code: {0}", ErrorType);
                }
            }
        }

        /// <summary>
        /// Gets the typed error.
        /// </summary>
        public SecureConnectionError ErrorType { get; }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // ErrorType is stored next to the base data so the serialization constructor can
            // restore it on the receiving side.
            info.AddValue("ErrorType", ErrorType);
            base.GetObjectData(info, context);
        }
    }
}
