using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    /// <summary>
    /// Error responses of simple message servers, by the end point that sent each.
    /// </summary>
    internal class SimpleMessageClientException : Exception
    {
        public SimpleMessageClientException(IDictionary<FQID, SimpleMessageErrorData> sourceErrors)
            : base(sourceErrors.Values.First().Message)
        {
            SourceErrors = new Dictionary<FQID, SimpleMessageErrorData>(sourceErrors);
        }

        public IReadOnlyDictionary<FQID, SimpleMessageErrorData> SourceErrors { get; }
    }
}
