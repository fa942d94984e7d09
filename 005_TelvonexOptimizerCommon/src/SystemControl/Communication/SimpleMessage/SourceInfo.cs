/*
 * Counts the response parts received from one source and checks them against the count implied by
 * the last part.
 */
using System;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    internal class SourceInfo
    {
        /// <summary>
        /// Starts at int.MaxValue so IsAllResponsesReceived stays false until the last part
        /// arrives. For example, a last part with PartIndex 2 sets the count to 3, and the third
        /// part received completes it.
        /// </summary>
        private int expectedPartCount = int.MaxValue;
        private int receivedResponseParts;

        public SimpleMessageErrorData ErrorData { get; set; }

        public bool IsAllResponsesReceived => receivedResponseParts == expectedPartCount;

        internal void ReportResponse(SimpleMessageHeader header)
        {
            if (header.IsLastPart)
            {
                expectedPartCount = header.PartIndex + 1;
            }
            if (++receivedResponseParts > expectedPartCount)
            {
                throw new Exception("Unexpected number of responses received");
            }
        }
    }
}
