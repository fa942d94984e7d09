// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace VideoOS.Platform.Messaging
{
    /// <summary>
    /// A connection to the event server of one site. The end points online are this process and, as
    /// the services of the stand-in's site run in this process too, the site's event server and
    /// recording server. A transmitted message reaches, on another thread, every communication
    /// filter registered for its id in this process when it is sent to one of these end points (or
    /// to none). The event server itself answers WhoAreOnline, and ProvideCurrentStateRequest with
    /// every hardware and device of the site as responding.
    /// </summary>
    public class MessageCommunication
    {
        public const string WhoAreOnlineRequest = "System.Messaging.WhoAreOnlineRequest";
        public const string WhoAreOnlineResponse = "System.Messaging.WhoAreOnlineResponse";
        public const string ProvideCurrentStateRequest = "MessageCommunication.ProvideCurrentStateRequest";
        public const string ProvideCurrentStateResponse = "MessageCommunication.ProvideCurrentStateResponse";
        private static readonly Guid[] StateKinds = { Kind.Hardware, Kind.Camera, Kind.Microphone, Kind.Speaker, Kind.Metadata, Kind.Input, Kind.Output };

        private readonly List<Filter> filters = new List<Filter>();

        internal MessageCommunication(ServerId serverId)
        {
            ServerId = serverId;
            Online.Add(new EndPointIdentityData(MessageCommunicationManager.EndPointFQID, System.Environment.UserName));
            Online.Add(new EndPointIdentityData(EndPoint("XPES", serverId.ServerHostname, 22331), "Event Server"));
            var recordingServerId = StandIn.VmsSite.Current?.RecordingServerId;
            if (recordingServerId != null)
            {
                Online.Add(new EndPointIdentityData(EndPoint("XPCORS", recordingServerId.ServerHostname, recordingServerId.Serverport), "Recording Server"));
            }
        }

        /// <summary>The stand-in's connection never drops: raised by nothing.</summary>
        public event EventHandler ConnectionStateChangedEvent;

        public bool IsConnected => true;

        internal ServerId ServerId { get; }

        internal Collection<EndPointIdentityData> Online { get; } = new Collection<EndPointIdentityData>();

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

        public void TransmitMessage(Message message) => TransmitMessage(message, null, null, null);

        public void TransmitMessage(Message message, FQID destinationEndpoint, FQID destinationObject, FQID sender)
        {
            if (message.MessageId == WhoAreOnlineRequest)
            {
                Deliver(new Message(WhoAreOnlineResponse, new Collection<EndPointIdentityData>(Online.ToList())), sender, null);
                return;
            }

            if (message.MessageId == ProvideCurrentStateRequest)
            {
                var site = StandIn.VmsSite.Current;
                var states = new Collection<ItemState>(site == null ? new List<ItemState>() : StateKinds
                    .SelectMany(kind => site.GetItemsByKind(kind))
                    .Select(item => new ItemState { FQID = item.FQID, State = "Responding" })
                    .ToList());
                Deliver(new Message(ProvideCurrentStateResponse, states), sender, null);
                return;
            }

            Deliver(message, destinationEndpoint, sender);
        }

        private static FQID EndPoint(string serverType, string hostName, int port) =>
            new FQID(new ServerId(serverType, hostName, port, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, Guid.Empty);

        private void Deliver(Message message, FQID destination, FQID sender)
        {
            if (destination != null && !Online.Any(e => e.EndPointFQID.Equals(destination)))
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
