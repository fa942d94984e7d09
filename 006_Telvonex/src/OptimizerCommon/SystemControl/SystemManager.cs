/*
 * Discovers which machines run optimizer modules and which users are online, by exchanging hello
 * and WhoAreOnline messages over the master site's communicators. Init creates the single instance
 * and must run before Instance is read. Construction subscribes each communicator to hello
 * requests for every hello version, so this process answers other modules at any time.
 * RequestMachineListAsync clears machineList and seeds it with servers from configuration. It then
 * adds response filters, broadcasts requests and sleeps while callbacks fill in machines, and
 * finally removes the filters and returns the collected machines. AddOrGetMachine merges machines
 * by host name and by shared IP address.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.SystemControl.Communication;
using Telvonex.OptimizerCommon.SystemControl.Communication.Hello;
using Telvonex.OptimizerCommon.Tracking;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.SystemControl
{
    [Localizable(false)]
    internal class SystemManager : ISystemManager, IDisposable
    {
        private const string ServerNotRespondingMessage = "Server Not Responding";

        /// <summary>
        /// Set by Init and called whenever a hello request or response is built, to describe this
        /// process's own module.
        /// </summary>
        private static ModuleInfoCallback moduleInfoCallback;
        private static SystemManager instance;

        /// <summary>
        /// One entry per hello protocol version. Every filter registration and every broadcast is
        /// repeated for each entry.
        /// </summary>
        private List<IHelloMessageService> helloMessageServiceList;
        private List<Communicator> communicatorList = new List<Communicator>();
        /// <summary>
        /// Keyed by host name. It is cleared at the start of each discovery request and filled from
        /// message callbacks.
        /// </summary>
        private ConcurrentDictionary<string, Machine> machineList = new ConcurrentDictionary<string, Machine>();
        /// <summary>
        /// Becomes true on the first connect and is never reset, so the disconnect handling below
        /// only runs after a connection has been up at least once.
        /// </summary>
        private bool hasBeenConnected;

        public static ISystemManager Instance
        {
            get
            {
                // Throws rather than creating the instance lazily, because construction needs the
                // callback passed to Init.
                if (instance == null) throw new Exception("System manager must be initialized");
                return instance;
            }
        }

        public int ConnectionCount => communicatorList.Count(c => c.IsConnected);

        private SystemManager(List<ServerId> serverIdList)
        {
            helloMessageServiceList = new List<IHelloMessageService>
            {
                new HelloMessageService(),
                new HelloMessageServiceV2(),
            };

            foreach (var sid in serverIdList)
            {
                var communicator = Communicator.GetInstance(sid);
                communicator.OnConnectedStateChanged += Communicator_OnConnectedStateChanged;
                communicatorList.Add(communicator);
                // Request filters stay registered for the life of the instance. Response filters
                // are added only for the duration of a discovery request.
                helloMessageServiceList.ForEach(service =>
               {
                   communicator.AddFilter(service.RequestMessageId, OnOptimizerHello);
               });
            }
        }

        public static void Init(ModuleInfoCallback moduleInfoCallback)
        {
            // A second Init throws; Release must run first before re-initializing.
            if (instance != null) throw new Exception("Already initialized");
            SystemManager.moduleInfoCallback = moduleInfoCallback;

            if (instance == null)
            {
                // Only the master site's server id is passed, so communicatorList ends up with
                // exactly one communicator.
                instance = new SystemManager(new List<ServerId> { EnvironmentManager.Instance.MasterSite.ServerId });
            }
        }

        public static void Release()
        {
            // After this, Instance throws until Init is called again.
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }
        }

        public Task<ICollection<Machine>> RequestMachineListAsync(TimeSpan wait)
        {
            // Cleared synchronously on the caller's thread before the background work starts, so
            // each request begins with no machines.
            machineList.Clear();
            return Task.Run(() =>
            {
                // Known servers are seeded before any message goes out, so replies from those
                // hosts merge into the existing entries by name or IP.
                AddServersToMachineList();

                // Prepare to receive response on "WhoAreOnline" messages
                foreach (var communicator in communicatorList)
                {
                    communicator.AddFilter("MessageCommunication.WhoAreOnlineResponse", OnWhoAreOnlineResponse);
                    helloMessageServiceList.ForEach(service =>
                    {
                        communicator.AddFilter(service.ResponseMessageId, OnOptimizerHello);
                    });
                }

                try
                {
                    // Send "Hello" and "WhoAreOnline" requests
                    var module = moduleInfoCallback();

                    // Each hello version sends its own request built from this process's module
                    // info. Peers reply with hello responses, which OnOptimizerHello handles.
                    helloMessageServiceList.ForEach(service =>
                    {
                        TransmitOptimizerHelloMessage(service.CreateRequest(module.Type, module.Version));
                    });
                    TransmitMessage(new Message("MessageCommunication.WhoAreOnlineRequest"));

                    // Blocks a pool thread for the whole wait. Replies arriving after the filters
                    // below are removed are not collected.
                    Thread.Sleep(wait);
                }
                finally
                {
                    // Runs even when the callback or a transmit throws, so response filters never
                    // outlive the request. The constructor's request filters are left in place.
                    foreach (var communicator in communicatorList)
                    {
                        communicator.RemoveFilter("MessageCommunication.WhoAreOnlineResponse", OnWhoAreOnlineResponse);
                        helloMessageServiceList.ForEach(service =>
                        {
                            communicator.RemoveFilter(service.ResponseMessageId, OnOptimizerHello);
                        });
                    }
                }
                return machineList.Values;
            });
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only unhooks the state event and the request filters. Response filters are removed by
        /// each request's finally block.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var communicator in communicatorList)
                {
                    communicator.OnConnectedStateChanged -= Communicator_OnConnectedStateChanged;
                    helloMessageServiceList.ForEach(service =>
                    {
                        communicator.RemoveFilter(service.RequestMessageId, OnOptimizerHello);
                    });
                }
            }
        }
        #endregion

        private void AddServersToMachineList()
        {
            var managementServer = new ManagementServer(EnvironmentManager.Instance.MasterSite);

            // Collect some known servers
            var recordingServerCount = managementServer.RecordingServerFolder.RecordingServers.Count;
            Log.Info($"Recording servers found:{recordingServerCount}");

            foreach (RecordingServer recordingServer in managementServer.RecordingServerFolder.RecordingServers)
            {
                // Disabled recording servers are left out of the machine list.
                if (!recordingServer.Enabled) continue;
                var machine = AddOrGetMachine(recordingServer.HostName, recordingServer.DisplayName);
                // The service IP is the machine's first resolved address, or an empty string when
                // resolution gave none.
                var recordingService = new Service(recordingServer.Id, "XPCORS", machine.IpAddresses.FirstOrDefault()?.ToString() ?? String.Empty);
                // AddOrUpdate replaces any entry with the same id. The management service below
                // uses TryAdd instead, so an existing entry with its id is kept.
                machine.ServiceList.AddOrUpdate(recordingService.Id, recordingService, (key, oldValue) => recordingService);
            }

            var managementServerMachine = AddOrGetMachine(managementServer.ComputerName, managementServer.DisplayName);
            var mgmtService = new Service(managementServer.Id, managementServer.ServerId.ServerType, managementServerMachine.IpAddresses.FirstOrDefault()?.ToString() ?? String.Empty);
            managementServerMachine.ServiceList.TryAdd(mgmtService.Id, mgmtService);
        }

        private void TransmitOptimizerHelloMessage(Message message, FQID destinationEndPoint = null)
        {
            try
            {
                TransmitMessage(message, destinationEndPoint);
            }
            catch (MIPException)
            {
                // A failed transmit is ignored only when the message id is the OptimizerMessages
                // hello request or response. For any other message id, the MIPException is
                // rethrown.
                if (message.MessageId != OptimizerMessages.HelloRequest &&
                     message.MessageId != OptimizerMessages.HelloResponse) throw;
            }
        }


        /// <summary>
        /// Sends to every communicator in turn. An exception from one communicator stops sending to
        /// the rest.
        /// </summary>
        private void TransmitMessage(Message message, FQID destinationEndPoint = null)
        {
            foreach (var communicator in communicatorList)
            {
                communicator.TransmitMessage(message, destinationEndPoint);
            }
        }

        private Machine AddOrGetMachine(string hostname, string displayName = "")
        {
            var ipAddresses = new List<IPAddress>();
            // If the name is already a key, ipAddresses stays empty. If resolution fails,
            // TryGetIpAddressesFromDnsName sets it to an empty list.
            if (!machineList.ContainsKey(hostname) && DnsNameHelper.TryGetIpAddressesFromDnsName(hostname, out ipAddresses))
            {
                foreach (var ipAddress in ipAddresses)
                {
                    var oldMachines = machineList
                                    .Where(m => m.Value.IpAddresses.Any(ha => ha.Equals(ipAddress)))
                                    .Select(m => m.Value)
                                    .ToList();

                    if (oldMachines.Any())
                    {
                        hostname = oldMachines.First().HostName;
                    }
                }
            }

            // A new Machine is built on every call, but GetOrAdd stores it only when the key is
            // absent. An existing entry keeps its original addresses and display name.
            return machineList.GetOrAdd(hostname, new Machine(hostname, ipAddresses, displayName));
        }

        private void Communicator_OnConnectedStateChanged(object sender, EventArgs e)
        {
            try
            {
                var communicator = (Communicator)sender;

                if (communicator.IsConnected)
                {
                    hasBeenConnected = true;
                }
                else if (hasBeenConnected)
                {
                    // After a drop that follows an earlier connection, a background task waits 5
                    // s, removes this communicator's hello request filters, waits 1 s and adds
                    // them back. It does this whether or not the connection has returned.
                    Task.Run(() =>
                    {
                        Thread.Sleep(5000);
                        helloMessageServiceList.ForEach(service =>
                        {
                            communicator.RemoveFilter(service.RequestMessageId, OnOptimizerHello);
                        });

                        Thread.Sleep(1000);
                        helloMessageServiceList.ForEach(service =>
                        {
                            communicator.AddFilter(service.RequestMessageId, OnOptimizerHello);
                        });
                    });
                }
            }
            catch (Exception error)
            {
                Tracker.Instance.TrackError("CommunicationLost Handler Error", error);
            }
        }

        private object OnWhoAreOnlineResponse(Message message, FQID dest, FQID source)
        {
            try
            {

                // Only a Collection<EndPointIdentityData> payload is handled. Each endpoint
                // becomes a session on the machine named by its server host name, keyed by the
                // endpoint's object id, so repeated responses overwrite earlier entries.
                if (message?.Data is Collection<EndPointIdentityData> messageData)
                {
                    foreach (var endPoint in messageData)
                    {
                        var endpointId = endPoint.EndPointFQID.ObjectId.ToString();
                        var session = new Session(endpointId, endPoint.IdentityName, endPoint.EndPointFQID.ServerId.ServerType);
                        AddOrGetMachine(endPoint.EndPointFQID.ServerId.ServerHostname).SessionList.AddOrUpdate(session.Id, session, (key, oldValue) => session);
                    }
                }
            }
            catch (Exception error)
            {
                Tracker.Instance.TrackError("WhoAreOnlineResponse Error", error);
            }

            return null;
        }

        private object OnOptimizerHello(Message message, FQID dest, FQID source)
        {
            try
            {
                // Dispatches to every hello service whose request or response id matches. If two
                // versions share an id, both handle the message.
                helloMessageServiceList.ForEach(service =>
                {
                    if (message.MessageId == service.RequestMessageId || message.MessageId == service.ResponseMessageId)
                    {
                        HandleOptimizerHelloMessage(service, message, source);
                    }
                });
            }
            catch (Exception error)
            {
                Tracker.Instance.TrackError("OptimizerHello Error", error);
            }
            return null;
        }

        private void HandleOptimizerHelloMessage(IHelloMessageService helloMessageService, Message message, FQID source)
        {
            if (message.MessageId == helloMessageService.RequestMessageId)
            {
                // Respond with Hello
                Log.Debug($"Received {message.MessageId} (Source: {source?.ServerId?.ServerHostname})");
                var module = moduleInfoCallback();
                // Replies only to the sender, using the same hello version the request came in on.
                TransmitOptimizerHelloMessage(helloMessageService.CreateResponse(module.Type, module.Version, module.Status), source);
            }
            else if (message.MessageId == helloMessageService.ResponseMessageId)
            {
                // Add to list
                var messageData = helloMessageService.ParseMessage(message);

                Log.Debug($"Received {message.MessageId} - {messageData} " + $"(Source: {source?.ServerId?.ServerHostname})");

                var module = new Module(messageData.KnownModuleType, messageData.ModuleVersion, messageData.ModuleName, messageData.Status);
                // Responses without a source are parsed and logged but not stored. Modules are
                // keyed by display name, so two modules of the same mapped type on one host
                // overwrite each other.
                if (source != null)
                {
                    AddOrGetMachine(source.ServerId.ServerHostname).ModuleList.AddOrUpdate(module.Name, module, (key, oldValue) => module);
                }
            }
        }
    }
}
