using System;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    /// <summary>
    /// An error response of a simple message server.
    /// </summary>
    internal class SimpleMessageException : Exception
    {
        public SimpleMessageException(SimpleMessageErrorData errorData)
            : base(errorData.Message)
        {
            ErrorData = errorData;
        }

        public SimpleMessageErrorData ErrorData { get; }
    }
}
