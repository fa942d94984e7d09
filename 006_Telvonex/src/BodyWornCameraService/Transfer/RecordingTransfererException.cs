/*
 * An exception for transfer failures that carries an ErrorType, so callers can tell kinds such as
 * Timeout, TaskFailure or TimeInFuture apart. The ErrorType is written to the serialization info
 * and read back from it, so it survives serialization along with the base exception data.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Telvonex.BodyWornCameraService.Transfer
{
    [Serializable]
    public class RecordingTransfererException : Exception
    {
        /// <summary>
        /// ErrorType keeps the default value of its enum here, while the message constructor
        /// defaults to Unknown.
        /// </summary>
        public RecordingTransfererException() { }

        public RecordingTransfererException(string message, ErrorType errorType = ErrorType.Unknown) : base(message) 
        {
            this.ErrorType = errorType;
        }

        public RecordingTransfererException(string message, ErrorType errorType, Exception inner) : base(message, inner)
        {
            this.ErrorType = errorType;
        }

        public ErrorType ErrorType { get; private set; }

        protected RecordingTransfererException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
            this.ErrorType = (ErrorType)info.GetValue("ErrorType", typeof(ErrorType));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            info.AddValue("ErrorType", this.ErrorType);
            base.GetObjectData(info, context);
        }
    }
}
