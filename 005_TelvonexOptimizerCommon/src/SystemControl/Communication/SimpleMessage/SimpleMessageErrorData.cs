using Newtonsoft.Json;
using System;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    /// <summary>
    /// The payload of an error response: what failed on the server and, optionally, an error code.
    /// </summary>
    internal class SimpleMessageErrorData
    {
        public SimpleMessageErrorData(Exception exception, string errorCode)
            : this(exception.Message, exception.GetType().FullName, errorCode)
        {
        }

        [JsonConstructor]
        public SimpleMessageErrorData(string message, string exceptionType, string errorCode)
        {
            Message = message;
            ExceptionType = exceptionType;
            ErrorCode = errorCode;
        }

        public string Message { get; }

        public string ExceptionType { get; }

        public string ErrorCode { get; }
    }
}
