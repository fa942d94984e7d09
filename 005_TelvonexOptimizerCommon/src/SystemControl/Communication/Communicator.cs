/*
 * Keeps one shared messaging endpoint per server and fans platform message filters out to local
 * receivers. GetInstance creates the Communicator for a ServerId on first request; creating it
 * starts the manager for that server and listens for connection changes. AddFilter registers one
 * platform filter per message id and appends receivers to it. Incoming messages reach
 * HandleMessage, which passes each one to every receiver recorded for its id. RemoveFilter drops a
 * receiver and unregisters the platform filter once that id has none left. Registration, removal
 * and dispatch all share the filter map under messageFilterLock.
 */
using System;
using System.Collections.Generic;
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Tracking;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.SystemControl.Communication
{
    internal class Communicator
    {
        private static readonly object instanceLock = new object();
        /// <summary>
        /// Caches instances by ServerId under instanceLock, so repeated calls with the same key
        /// return the same object and start the manager only once for that key.
        /// </summary>
        private static readonly Dictionary<ServerId, Communicator> instanceMap = new Dictionary<ServerId, Communicator>();
        
        private ServerId serverId;
        private readonly object messageFilterLock = new object();
        /// <summary>
        /// Maps a message id to its platform filter handle and its receivers. There is one entry
        /// per id, and the entry is removed when its last receiver goes.
        /// </summary>
        private readonly Dictionary<string, MessageFilterInfo> messageFilterMap = new Dictionary<string, MessageFilterInfo>();

        public event EventHandler OnConnectedStateChanged;
        public ServerId ServerId => serverId;
        public bool IsConnected => MessageCommunication != null && MessageCommunication.IsConnected;


        private Communicator(ServerId serverId)
        {
            this.serverId = serverId;
            MessageCommunicationManager.Start(serverId);
            MessageCommunication.ConnectionStateChangedEvent += MessageCommunication_ConnectionStateChangedEvent;
        }

        /// <summary>
        /// Looked up on every access rather than stored, so it can be null; AddFilter,
        /// RemoveFilter, TransmitMessage and IsConnected check for null before using it.
        /// </summary>
        private MessageCommunication MessageCommunication => MessageCommunicationManager.Get(serverId);

        public static Communicator GetInstance(ServerId serverId)
        {
            lock (instanceLock)
            {
                if (!instanceMap.TryGetValue(serverId, out Communicator instance))
                {
                    instance = new Communicator(serverId);
                    instanceMap[serverId] = instance;
                }

                return instance;
            }
        }

        /// <summary>
        /// When no messaging is available, the receiver is not recorded and no error is raised. A
        /// receiver added twice is stored twice, so it runs twice per message and needs two
        /// RemoveFilter calls.
        /// </summary>
        public void AddFilter(string messageId, MessageReceiver messageReceiver)
        {
            if (this.MessageCommunication == null)
            {
                return;
            }

            lock (this.messageFilterLock)
            {
                if (!this.messageFilterMap.TryGetValue(messageId, out MessageFilterInfo filterInfo))
                {
                    // Only the first receiver for an id registers with the platform; later
                    // receivers for the same id share this filter.
                    object communicationObjectFilter = this.MessageCommunication.RegisterCommunicationFilter(HandleMessage, new CommunicationIdFilter(messageId));
                    this.messageFilterMap.Add(messageId, new MessageFilterInfo(communicationObjectFilter));
                }

                this.messageFilterMap[messageId].MessageReceivers.Add(messageReceiver);
            }
        }

        /// <summary>
        /// Removes one occurrence of the receiver. The platform filter is released only when no
        /// receivers remain, and the map entry is dropped even when messaging is no longer
        /// available.
        /// </summary>
        public void RemoveFilter(string messageId, MessageReceiver messageReceiver)
        {
            lock (this.messageFilterLock)
            {
                if (this.messageFilterMap.TryGetValue(messageId, out MessageFilterInfo filterInfo))
                {
                    filterInfo.MessageReceivers.Remove(messageReceiver);
                    if (filterInfo.MessageReceivers.Count == 0)
                    {
                        if (this.MessageCommunication != null)
                        {
                            this.MessageCommunication.UnRegisterCommunicationFilter(filterInfo.CommunicationObjectFilter);
                        }

                        this.messageFilterMap.Remove(messageId);
                    }
                }
            }
        }

        /// <summary>
        /// Without messaging, the message is dropped without error. A null destination is passed on
        /// as is, and the sender is always the manager's own endpoint.
        /// </summary>
        public void TransmitMessage(Message message, FQID destinationEndPoint = null)
        {
            MessageCommunication messageCommunication = this.MessageCommunication;
            messageCommunication?.TransmitMessage(message, destinationEndPoint, null, MessageCommunicationManager.EndPointFQID);
        }

        /// <summary>
        /// Runs with messageFilterLock held, so registrations and removals on other threads wait
        /// until dispatch ends. It always returns null.
        /// </summary>
        private object HandleMessage(Message message, FQID destination, FQID sender)
        {
            try
            {
                lock (messageFilterLock)
                {
                    if (messageFilterMap.TryGetValue(message.MessageId, out MessageFilterInfo filterInfo))
                    {
                        // Iterates a copy, so a receiver on this thread can call AddFilter or
                        // RemoveFilter (the lock is reentrant) without breaking the enumeration.
                        foreach (var receiver in new List<MessageReceiver>(filterInfo.MessageReceivers))
                        {
                            // A failing receiver is logged, and the remaining receivers still get
                            // the message.
                            try
                            {
                                receiver(message, destination, sender);
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Error handling message. " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error handling message. " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Raises OnConnectedStateChanged on every connection change, and subscribers read
        /// IsConnected to learn the new state. Failures go to the tracker instead of propagating.
        /// </summary>
        private void MessageCommunication_ConnectionStateChangedEvent(object sender, EventArgs e)
        {
            try
            {
                var hostname = serverId.ServerHostname;
                if (MessageCommunication != null && !MessageCommunication.IsConnected)
                {
                    OnConnectedStateChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    OnConnectedStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
               Tracker.Instance.TrackError("ConnectionStateChangedEvent Failed", ex);
            }
        }
    }
}
