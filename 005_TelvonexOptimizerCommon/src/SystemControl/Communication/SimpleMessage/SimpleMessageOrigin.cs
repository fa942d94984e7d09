/*
 * Integer codes for the Origin header field, marking client or server senders.
 */
namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    internal class SimpleMessageOrigin
    {
        public const int Client = 1;
        public const int Server = 2;
    }
}
