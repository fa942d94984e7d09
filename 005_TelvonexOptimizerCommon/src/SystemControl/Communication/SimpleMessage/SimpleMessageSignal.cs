/*
 * Integer codes for the Signal header field: payload data, cancellation of a request, or error.
 */
namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    internal class SimpleMessageSignal
    {
        public const int Data = 1;
        public const int Cancel = 2;
        public const int Error = 3;
    }
}
