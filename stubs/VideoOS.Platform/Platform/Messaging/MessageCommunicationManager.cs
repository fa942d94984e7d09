// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Net;

namespace VideoOS.Platform.Messaging
{
    /// <summary>
    /// Keeps one <see cref="MessageCommunication"/> per server. This process is one end point on the
    /// stand-in's event server: messages travel between the MessageCommunications of this process.
    /// </summary>
    public static class MessageCommunicationManager
    {
        private static readonly Dictionary<ServerId, MessageCommunication> Communications = new Dictionary<ServerId, MessageCommunication>();

        public static FQID EndPointFQID { get; } = new FQID(
            new ServerId("MIPEndPoint", Dns.GetHostName(), 0, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, Guid.Empty);

        public static void Start(ServerId serverId)
        {
            lock (Communications)
            {
                if (!Communications.ContainsKey(serverId))
                {
                    Communications[serverId] = new MessageCommunication(serverId);
                }
            }
        }

        public static MessageCommunication Get(ServerId serverId)
        {
            lock (Communications)
            {
                return serverId != null && Communications.TryGetValue(serverId, out var communication) ? communication : null;
            }
        }

        internal static List<MessageCommunication> All()
        {
            lock (Communications)
            {
                return new List<MessageCommunication>(Communications.Values);
            }
        }
    }
}
