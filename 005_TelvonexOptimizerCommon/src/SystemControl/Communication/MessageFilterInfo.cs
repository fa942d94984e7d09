/*
 * Pairs the handle returned by one platform filter registration with the receivers sharing it, so
 * Communicator can unregister the handle once that list is empty.
 */
using System.Collections.Generic;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.SystemControl.Communication
{
    internal class MessageFilterInfo
    {
        public MessageFilterInfo(object communicationObjectFilter)
        {
            CommunicationObjectFilter = communicationObjectFilter;
            MessageReceivers = new List<MessageReceiver>();
        }

        public object CommunicationObjectFilter { get; }
        public List<MessageReceiver> MessageReceivers { get; }
    }
}
