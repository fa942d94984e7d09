/*
 * Builds a listing of the machines in the system and answers hello requests from peers. A
 * singleton created by Init registers, on each server communicator, a handler for incoming hello
 * requests of every hello protocol version. RequestMachineListAsync seeds the listing from the
 * management server configuration, listens for a while for who-are-online and hello responses,
 * broadcasts the requests, waits, and returns what has accumulated. All incoming data pass through
 * AddOrGetMachine, which merges host names that share an IP address into one Machine. Init must
 * run before Instance is read, and Release disposes the instance so Init can run again.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.SystemControl.Communication;
using Telvonex.OptimizerCommon.SystemControl.Communication.Hello;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.SystemControl
{
    [Localizable(false)]
    public class SystemManager : ISystemManager, IDisposable
    {
        private const string ServerNotRespondingMessage = "Server Not Responding";
        /// <summary>
        /// Static so both the request path and the reply path can ask the host process for its own
        /// module type, version and status; set by Init before the instance is built.
        /// </summary>
        private static ModuleInfoCallback moduleInfoCallback;
        private static SystemManager instance;

        /// <summary>
        /// One entry per hello protocol version; every filter registration and every hello send
        /// loops over this list, so peers using either version are served.
        /// </summary>
        private List<IHelloMessageService> helloMessageServiceList;
        private List<Communicator> communicatorList = new List<Communicator>();
        /// <summary>
        /// Keyed by host name after IP-based merging in AddOrGetMachine.
        /// </summary>
        private ConcurrentDictionary<string, Machine> machineList = new ConcurrentDictionary<string, Machine>();
        /// <summary>
        /// Becomes true on the first connected notification; disconnects before that are ignored,
        /// so hello filters are not reset during startup.
        /// </summary>
        private bool hasBeenConnected;

        /// <summary>
        /// Each communicator gets the connection-state handler and the request filters here, so
        /// hello requests are answered from construction on; response filters are added only while
        /// a machine-list request runs.
        /// </summary>
        private SystemManager(List<ServerId> serverIdList)
        {
            this.helloMessageServiceList = new List<IHelloMessageService>()
            {
                new HelloMessageService(),
                new HelloMessageServiceV2()
            };

            foreach (var serverId in serverIdList)
            {
                var communicator = Communicator.GetInstance(serverId);
                communicator.OnConnectedStateChanged += this.Communicator_OnConnectedStateChanged;
                this.communicatorList.Add(communicator);

                this.helloMessageServiceList.ForEach(service =>
                    communicator.AddFilter(service.RequestMessageId, OnOptimizerHello));
            }
        }

        /// <summary>
        /// Gets the instance of SystemManager
        /// </summary>
        public static ISystemManager Instance
        {
            get
            {
                if (instance == null)
                {
                    throw new InvalidOperationException("System manager must be initialized");
                }
                return instance;
            }
        }

        /// <summary>
        /// Counts only communicators whose IsConnected is true at the moment of the call.
        /// </summary>
        public int ConnectionCount => communicatorList.Count(c => c.IsConnected);

        /// <summary>
        /// Initializes the singleton instance.
        /// </summary>
        /// <param name="moduleInfoCallback"></param>
        public static void Init(ModuleInfoCallback moduleInfoCallback)
        {
            if (instance != null)
            {
                throw new Exception("Already initialized");
            }
            SystemManager.moduleInfoCallback = moduleInfoCallback;

            if (instance == null)
            {
                // Only the master site's server id is passed, so one communicator is created here.
                instance = new SystemManager(new List<ServerId>() { EnvironmentManager.Instance.MasterSite.ServerId });
            }
        }


        public static void Release()
        {
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }
        }

        /// <summary>
        /// The shared listing is cleared synchronously, before the background task starts, so
        /// machines from an earlier call are not returned again.
        /// </summary>
        public Task<System.Collections.Generic.ICollection<Machine>> RequestMachineListAsync(TimeSpan wait)
        {
            machineList.Clear();
            return Task.Run(() =>
            {
                // Add machines that are known to be online
                AddServersToMachineList();

                // Ask around which machines are online and which do not
                foreach (Communicator communicator in communicatorList)
                {
                    // Check that the servers are online
                    communicator.AddFilter(MessageCommunication.WhoAreOnlineResponse, this.OnWhoAreOnlineResponse);

                    // Ask for own defined modules
                    this.helloMessageServiceList.ForEach(service =>
                        communicator.AddFilter(service.ResponseMessageId, OnOptimizerHello));
                }

                // The finally block removes the temporary response filters even if the callback or
                // a send throws; responses are collected by those filters only while the thread
                // sleeps for the given wait.
                try
                {
                    // Ask for own defined modules
                    var module = moduleInfoCallback();

                    // Sends one hello request per protocol version, each built from this process's
                    // own module type and version.
                    this.helloMessageServiceList.ForEach(service =>
                        TransmitOptimizerHelloMessage(service.CreateRequest(module.Type, module.Version)));

                    // Ask around which Milestone services are online
                    TransmitMessage(new Message(MessageCommunication.WhoAreOnlineRequest));

                    // Take time to list the machines
                    Thread.Sleep(wait);
                }
                finally
                {
                    foreach (Communicator communicator in communicatorList)
                    {
                        // Remove handler
                        communicator.RemoveFilter(MessageCommunication.WhoAreOnlineResponse, this.OnWhoAreOnlineResponse);

                        // Remove handlers
                        this.helloMessageServiceList.ForEach(service =>
                            communicator.RemoveFilter(service.ResponseMessageId, OnOptimizerHello));
                    }
                }
                // Returned after the response filters are gone, so who-are-online and hello
                // responses arriving later no longer reach the listing.
                return this.machineList.Values;
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Undoes what the constructor registered: the connection-state handler and the hello
        /// request filters on each communicator.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var communicator in this.communicatorList)
                {
                    communicator.OnConnectedStateChanged -= this.Communicator_OnConnectedStateChanged;
                    this.helloMessageServiceList.ForEach(service =>
                        communicator.RemoveFilter(service.RequestMessageId, OnOptimizerHello));
                }
            }
        }

        /// <summary>
        /// Seeds the listing from configuration: each enabled recording server becomes a machine
        /// with an XPCORS service whose IP is the first resolved address, or empty text when
        /// resolution gave none; the management server is added last.
        /// </summary>
        private void AddServersToMachineList()
        {
            var managerServer = new ManagementServer(EnvironmentManager.Instance.MasterSite);
            var recordingServerCount = managerServer.RecordingServerFolder.RecordingServers.Count;
            Log.Info($"Recording servers found:{recordingServerCount}");
            foreach (RecordingServer recordingServer in managerServer.RecordingServerFolder.RecordingServers)
            {
                if (recordingServer.Enabled)
                {
                    var m = this.AddOrGetMachine(recordingServer.HostName, recordingServer.DisplayName);


                    var recordingService = new Service(recordingServer.Id, "XPCORS",
                        m.IpAddresses.FirstOrDefault()?.ToString() ?? string.Empty);
                    // AddOrUpdate replaces a service with the same id, whereas the TryAdd below
                    // keeps an existing management service entry.
                    m.ServiceList.AddOrUpdate(recordingService.Id, recordingService,
                        (key, oldValue) => recordingService);
                }
            }

            var machine = this.AddOrGetMachine(managerServer.ComputerName, managerServer.DisplayName);
            var managementService = new Service(managerServer.Id, managerServer.ServerId.ServerType,
                machine.IpAddresses.FirstOrDefault()?.ToString() ?? string.Empty);
            machine.ServiceList.TryAdd(managementService.Id, managementService);
        }

        /// <summary>
        /// Swallows MIPException only for hello request and response messages, so a failed hello
        /// send does not stop the caller; for any other message the exception is rethrown.
        /// </summary>
        private void TransmitOptimizerHelloMessage(Message message, FQID destinationEndPoint = null)
        {
            try
            {
                this.TransmitMessage(message, destinationEndPoint);
            }
            catch (MIPException)
            {
                if (message.MessageId != OptimizerMessages.HelloRequest &&
                    message.MessageId != OptimizerMessages.HelloResponse)
                {
                    throw;
                }
            }
        }

        private void TransmitMessage(Message message, FQID destinationEndPoint = null)
        {
            foreach (Communicator communicator in communicatorList)
            {
                communicator.TransmitMessage(message, destinationEndPoint);
            }
        }

        /// <summary>
        /// Gets or creates a machine in the listing.
        /// </summary>
        /// <param name="hostname">Hostname</param>
        /// <param name="displayName">Display Name</param>
        /// <returns>Machine object</returns>
        private Machine AddOrGetMachine(string hostname, string displayName = "")
        {

            // Get IP Addresses
            var ipAddressList = new List<System.Net.IPAddress>();
            if (!this.machineList.ContainsKey(hostname) &&
                DnsNameHelper.TryGetIpAddressesFromDnsName(hostname, out ipAddressList))
            {
                foreach (var ipAddress in ipAddressList)
                {
                    var existingMachines = this.machineList.Where(m =>
                        m.Value.IpAddresses.Any(ha => ha.Equals(ipAddress))).Select(m => m.Value).ToList();
                    if (existingMachines.Any())
                    {
                        hostname = existingMachines.First().HostName;
                    }
                }
            }

            // GetOrAdd keeps any existing entry, so the new Machine and its IP list matter only
            // for a new key; a failed lookup adds the machine with an empty IP list.
            return this.machineList.GetOrAdd(hostname, new Machine(hostname, ipAddressList, displayName));
        }

        /// <summary>
        /// Runs on each communicator state change; only a loss after an earlier connection triggers
        /// re-registration, and any exception is tracked rather than thrown.
        /// </summary>
        private void Communicator_OnConnectedStateChanged(object sender, EventArgs e)
        {
            // Avoid running this before "real" communication issues occur
            Communicator c;
            try
            {
                c = (Communicator)sender;
                if (c.IsConnected)
                {
                    this.hasBeenConnected = true;
                }
                else if (this.hasBeenConnected)
                {
                    // Communication lost, resetting hello message handing in background.
                    Task.Run(() =>
                    {
                        // Initial communication delay
                        Thread.Sleep(5000);

                        // After a 5 s delay, the hello request filters of every version are
                        // removed and, 1 s later, added again on the same communicator; this runs
                        // on a background task so the event handler returns at once.
                        this.helloMessageServiceList.ForEach(service =>
                            c.RemoveFilter(service.RequestMessageId, this.OnOptimizerHello));

                        // Second grace period after initial reconnect after an aggressive disconnect.
                        Thread.Sleep(1000);

                        this.helloMessageServiceList.ForEach(service =>
                            c.AddFilter(service.RequestMessageId, this.OnOptimizerHello));
                    });
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackError("CommunicationLost Handler Error", ex);
            }
        }

        // Receives the WhoAreOnlineResponse.
        private object OnWhoAreOnlineResponse(Message message, FQID dest, FQID source)
        {
            try
            {
                // Any payload other than a Collection<EndPointIdentityData> is ignored. Each
                // endpoint becomes a session keyed by its object id on the machine named by its
                // server host name, replacing an earlier session with that id.
                if (message?.Data is System.Collections.ObjectModel.Collection<EndPointIdentityData> whoAreOnlineResponseMessages)
                {
                    foreach (EndPointIdentityData endPointData in whoAreOnlineResponseMessages)
                    {
                        string id = endPointData.EndPointFQID.ObjectId.ToString();
                        var session = new Session(id, endPointData.IdentityName,
                            endPointData.EndPointFQID.ServerId.ServerType);
                        this.AddOrGetMachine(endPointData.EndPointFQID.ServerId.ServerHostname)
                            .SessionList.AddOrUpdate(session.Id, session, (key, oldValue) => session);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackError("WhoAreOnlineResponse Error", ex);
            }

            return null;
        }

        /// <summary>
        /// Provides the receiving target method for hello messages.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="dest"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        private object OnOptimizerHello(Message message, FQID dest, FQID source)
        {
            try
            {
                // The message id is compared with each version's request and response ids, so the
                // message is handled by whichever versions carry that id.
                this.helloMessageServiceList.ForEach(service =>
                {
                    if (message.MessageId == service.RequestMessageId ||
                        message.MessageId == service.ResponseMessageId)
                    {
                        this.HandleOptimizerHelloMessage(service, message, source);
                    }
                });
            }
            catch (MIPException ex)
            {
                // Send failures from the platform are only logged; any other exception is tracked
                // as an error.
                Log.Error($"Replying an OptimizerHello request failed: {ex.Message}");
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackError("OptimizerHello Error", ex);
            }

            return null;
        }

        private void HandleOptimizerHelloMessage(IHelloMessageService helloMessageService, Message message, FQID source)
        {
            // A request is answered to its source with this process's module type, version and
            // status.
            if (message.MessageId == helloMessageService.RequestMessageId)
            {
                // Hello Request received - reply.
                Log.Debug(
                    "Received " + message.MessageId + " (Source: " + source?.ServerId?.ServerHostname + ")");

                // Ask for own defined modules
                var module = moduleInfoCallback();

                this.TransmitOptimizerHelloMessage(
                    helloMessageService.CreateResponse(module.Type, module.Version, module.Status), source);
            }
            else if (message.MessageId == helloMessageService.ResponseMessageId)
            {
                // Hello Response received.
                var result = helloMessageService.ParseMessage(message);
                Log.Debug(
                    $"Received {message.MessageId} - {result} " + "(Source: " + source?.ServerId?.ServerHostname + ")");

                // Module.Name becomes the dictionary key, so two responses from one host that
                // resolve to the same display name replace each other.
                var module = new Module(result.KnownModuleType, result.ModuleVersion, result.ModuleName, result.Status);

                // A response without a source is logged but cannot be tied to a host, so it is not
                // stored.
                if (source != null)
                {
                    this.AddOrGetMachine(source.ServerId.ServerHostname).ModuleList.AddOrUpdate(module.Name, module,
                        (key, oldValue) => module);
                }
            }
        }
    }
}
