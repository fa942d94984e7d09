// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace VideoOS.Platform.Messaging
{
    /// <summary>
    /// A connection to the event server of one site. A transmitted message reaches, on another thread,
    /// every communication filter registered for its id in this process whose end point it is sent
    /// to (all of them when no destination is given). The event server itself answers WhoAreOnline.
    /// </summary>
    public class MessageCommunication
    {
        public const string WhoAreOnlineRequest = "System.Messaging.WhoAreOnlineRequest";
        public const string WhoAreOnlineResponse = "System.Messaging.WhoAreOnlineResponse";

        private readonly List<Filter> filters = new List<Filter>();

        internal MessageCommunication(ServerId serverId)
        {
            ServerId = serverId;
        }

        /// <summary>The stand-in's connection never drops: raised by nothing.</summary>
        public event EventHandler ConnectionStateChangedEvent;

        public bool IsConnected => true;

        internal ServerId ServerId { get; }

        public object RegisterCommunicationFilter(MessageReceiver messageReceiver, CommunicationIdFilter communicationIdFilter)
        {
            var filter = new Filter(messageReceiver, communicationIdFilter.MessageId);
            lock (filters)
            {
                filters.Add(filter);
            }

            return filter;
        }

        public void UnRegisterCommunicationFilter(object filter)
        {
            lock (filters)
            {
                filters.Remove(filter as Filter);
            }
        }

        public void TransmitMessage(Message message, FQID destinationEndpoint, FQID destinationObject, FQID sender)
        {
            if (message.MessageId == WhoAreOnlineRequest)
            {
                var online = new Collection<EndPointIdentityData>
                {
                    new EndPointIdentityData(MessageCommunicationManager.EndPointFQID, System.Environment.UserName),
                };
                Deliver(new Message(WhoAreOnlineResponse, online), sender, null);
                return;
            }

            Deliver(message, destinationEndpoint, sender);
        }

        private static void Deliver(Message message, FQID destination, FQID sender)
        {
            if (destination != null && !destination.Equals(MessageCommunicationManager.EndPointFQID))
            {
                return;
            }

            foreach (var communication in MessageCommunicationManager.All())
            {
                List<Filter> targets;
                lock (communication.filters)
                {
                    targets = communication.filters.Where(f => f.MessageId == message.MessageId).ToList();
                }

                foreach (var target in targets)
                {
                    Task.Run(() => target.Receiver(message, destination, sender));
                }
            }
        }

        private class Filter
        {
            public Filter(MessageReceiver receiver, string messageId)
            {
                Receiver = receiver;
                MessageId = messageId;
            }

            public MessageReceiver Receiver { get; }
            public string MessageId { get; }
        }
    }
}
