/*
 * Tracks whether the management server and the local recording server are responding, using
 * XProtect message communication on the master site. The constructor resolves both server
 * identities, starts messaging and registers two filtered handlers plus a connection-state
 * handler. Whenever the connection comes up, a current-state request is sent; its reply reaches
 * OnProvideCurrentStateResponse, while later server events arrive through OnNewEventIndication.
 * Both paths feed UpdateState, which sets the two public flags. Dispose removes the registrations
 * made in the constructor.
 */
using System;
using System.Linq;
using Telvonex.BodyWornCameraService.Util;
using Telvonex.LoggerRegistryConfig;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace Telvonex.BodyWornCameraService.Service
{
    internal class XProtectStatusMonitor : IDisposable
    {
        private const string ServerNotRespondingMessage = @"Server Not Responding";

        private readonly MessageCommunication messageCommunication;

        private readonly object provideCurrentStateResponseFilter;
        private readonly object newEventIndicationFilter;

        private readonly FQID localRecordingServer;
        private readonly FQID managementServer;

        /// <summary>
        /// Both flags start true, so a server counts as running until a state or event says
        /// otherwise.
        /// </summary>
        public bool IsManagementServerRunning { get; private set; } = true;

        public bool IsRecordingServerRunning { get; private set; } = true;

        public XProtectStatusMonitor()
        {
            // Falls back to an empty FQID when no local recording server item is found.
            localRecordingServer = new XProtectItemFinder().GetLocalRecordingServerItem()?.FQID ?? new FQID();
            // Takes the first item of the system-defined hierarchy as the management server.
            managementServer = Configuration.Instance.GetItems(ItemHierarchy.SystemDefined)[0].FQID;

            MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
            messageCommunication = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);
            // States are requested from this handler, so the first request goes out only once the
            // connection is reported as up.
            messageCommunication.ConnectionStateChangedEvent += MessageCommunication_ConnectionStateChangedEvent;

            // register to receive indications
            provideCurrentStateResponseFilter = messageCommunication.RegisterCommunicationFilter(
                OnProvideCurrentStateResponse,
                // Filter that only takes the specified content id
                new CommunicationIdFilter(MessageCommunication.ProvideCurrentStateResponse));

            newEventIndicationFilter = messageCommunication.RegisterCommunicationFilter(
                OnNewEventIndication,
                // Filter that only takes the specified content id
                new CommunicationIdFilter(MessageId.Server.NewEventIndication));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                messageCommunication.UnRegisterCommunicationFilter(newEventIndicationFilter);
                messageCommunication.UnRegisterCommunicationFilter(provideCurrentStateResponseFilter);
                messageCommunication.ConnectionStateChangedEvent -= MessageCommunication_ConnectionStateChangedEvent;
            }
        }

        private void RequestAllStates()
        {
            messageCommunication.TransmitMessage(new Message(MessageCommunication.ProvideCurrentStateRequest));
        }

        /// <summary>
        /// Only the exact text Server Not Responding marks a server as down, and any other text
        /// marks it as running. For example, after Server Not Responding sets
        /// IsRecordingServerRunning to false, the next recording-server message with different text
        /// sets it back to true. The management check runs first, so an id matching both servers
        /// updates only the management flag.
        /// </summary>
        private void UpdateState(FQID server, string message)
        {
            if (IsManagementServer(server))
            {
                IsManagementServerRunning = message != ServerNotRespondingMessage;
                return;
            }

            if (IsRecordingServer(server))
            {
                IsRecordingServerRunning = message != ServerNotRespondingMessage;
            }
        }

        /// <summary>
        /// Servers are matched by ObjectId alone; the rest of the FQID is ignored.
        /// </summary>
        private bool IsRelevantServer(FQID fqid) => IsManagementServer(fqid) || IsRecordingServer(fqid);

        private bool IsManagementServer(FQID fqid) => managementServer.ObjectId.Equals(fqid.ObjectId);

        private bool IsRecordingServer(FQID fqid) => localRecordingServer.ObjectId.Equals(fqid.ObjectId);

        private void MessageCommunication_ConnectionStateChangedEvent(object sender, EventArgs e)
        {
            // On disconnect the flags keep their last values, and only a warning is logged.
            if (!messageCommunication.IsConnected)
            {
                Log.Warn($"Status communication with XProtect is not working (check event server)");
                return;
            }

            Log.Info($"Status communication with XProtect is now working");
            RequestAllStates();
        }

        /// <summary>
        /// Handles the reply to RequestAllStates. A payload that is not an ItemState collection is
        /// ignored, and from the list only items for the two tracked servers are applied. The
        /// method returns null as the filter result.
        /// </summary>
        private object OnProvideCurrentStateResponse(Message message, FQID dest, FQID source)
        {
            if (message?.Data is System.Collections.ObjectModel.Collection<ItemState> states)
            {
                foreach (var state in states.Where(i => IsRelevantServer(i.FQID)))
                {
                    UpdateState(state.FQID, state.State);
                }
            }
            return null;
        }

        private object OnNewEventIndication(Message message, FQID dest, FQID source)
        {
            if (message.MessageId == MessageId.Server.NewEventIndication)
            {
                if (message.Data is VideoOS.Platform.Data.BaseEvent eventIndication)
                {
                    // The event header's source identifies the server, and the header message
                    // becomes the state text passed to UpdateState.
                    var eventSource = eventIndication.EventHeader.Source.FQID;
                    if (eventIndication != null && IsRelevantServer(eventSource))
                    {
                        UpdateState(eventSource, eventIndication.EventHeader.Message);
                    }
                }
            }
            return null;
        }        
    }
}
