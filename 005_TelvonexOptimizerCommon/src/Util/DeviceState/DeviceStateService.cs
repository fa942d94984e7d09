/*
 * Fetches the responding status of devices or FQIDs from the master site by sending one
 * current-state request over MessageCommunication and waiting for the reply. SetupStateReceiver
 * registers ProvideCurrentStateResponseHandler and transmits the request. WaitForStates blocks
 * until the handler signals. The public methods then match the received ItemState list against the
 * caller's items and add Unknown entries for any item that was not matched. Both public methods
 * share the received list, the cache flag, the wait event and the filter handle, so each holds the
 * same lock for the whole round trip and unregisters the filter before returning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Telvonex.LoggerRegistryConfig;

using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.Util.DeviceState
{
    [Localizable(false)]
    public class DeviceStateService : IDeviceStateService, IDisposable
    {
        /// <summary>
        /// Signalled by the response handler, even when reading the reply fails, so a waiting
        /// caller always wakes once a reply arrives.
        /// </summary>
        private readonly ManualResetEvent receivedDeviceStateEvent = new ManualResetEvent(false);
        /// <summary>
        /// Serializes whole request, wait and match cycles so two callers never share one pending
        /// request or overwrite each other's filter handle.
        /// </summary>
        private readonly object hasReceivedStatesLock = new object();

        /// <summary>
        /// Handle returned when the response filter is registered; a non-null value means a filter
        /// is still registered and the finally blocks must unregister it.
        /// </summary>
        private object communicationFilter;

        private MessageCommunication messageCommunication;
        /// <summary>
        /// The last received states, replaced as a whole by the handler; readers call ToList on it
        /// before filtering.
        /// </summary>
        private List<ItemState> allItemStates = new List<ItemState>();
        /// <summary>
        /// Set by the handler when processing the reply throws, and rethrown on the waiting thread
        /// by WaitForStates.
        /// </summary>
        private Exception responseException;
        /// <summary>
        /// Cache flag shared by GetStates and GetStatesForFqids: when it is true and refreshStates
        /// is false, allItemStates is reused without a new request.
        /// </summary>
        private bool hasReceivedStates = false;

        #region Public Interface

        /// <summary>
        /// Gets the current state for a list of devices in a synchronous fashion.
        /// </summary>
        /// <param name="allDevices">List of all devices that the state should be retrieved for.</param>
        /// <param name="refreshStates">Whether to refresh states or not. Set to false to get cached news</param>
        public List<DeviceState> GetStates(IList<Device> allDevices, bool refreshStates = true)
        {
            // Null or empty input returns an empty list without contacting the server.
            if (allDevices is null || allDevices.Count == 0)
            {
                return new List<DeviceState>();
            }

            lock (hasReceivedStatesLock)
            {
                try
                {
                    if (refreshStates)
                    {
                        // Clearing the flag forces the branch below to send a new request.
                        hasReceivedStates = false;
                    }

                    if (!hasReceivedStates)
                    {
                        bool setuppedStateReceiver = SetupStateReceiver();
                        if (!setuppedStateReceiver)
                        {
                            // With no master site or no MessageCommunication, every device is
                            // reported as Unknown instead of throwing.
                            return CreateUnknownDeviceStateList(allDevices);
                        }

                        WaitForStates();
                        hasReceivedStates = true;
                    }

                    var deviceList = GetStateForOnlineDevices(allDevices);
                    // Devices absent from the reply are appended as Unknown and disabled, so every
                    // input device has at least one entry in the result.
                    deviceList = AddStateForOfflineDevices(deviceList, allDevices);
                    return deviceList;
                }
                catch (Exception ex)
                {
                    // Server errors and timeouts degrade to an all-Unknown list; any other
                    // exception, such as a failed cast of a device's UserData, reaches the caller.
                    if (ex is MIPException || ex is TimeoutException)
                    {
                        Log.Error("Could not get device status ", ex);

                        return CreateUnknownDeviceStateList(allDevices);
                    }
                    else
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs on every exit path, including the early returns, so no call leaves the
                    // response handler registered.
                    if (communicationFilter != null)
                    {
                        messageCommunication?.UnRegisterCommunicationFilter(communicationFilter);
                        communicationFilter = null;
                    }
                }
            }
        }

        public List<FqidState> GetStatesForFqids(IList<FQID> allFqids, bool refreshStates = true)
        {
            if (allFqids is null || allFqids.Count == 0)
            {
                return new List<FqidState>();
            }

            lock (hasReceivedStatesLock)
            {
                try
                {
                    if (refreshStates)
                    {
                        hasReceivedStates = false;
                    }

                    if (!hasReceivedStates)
                    {
                        var setuppedStateReceiver = SetupStateReceiver();
                        if (!setuppedStateReceiver)
                        {
                            return CreateUnknownFqidStateList(allFqids);
                        }

                        WaitForStates();
                        hasReceivedStates = true;
                    }

                    var fqidStateList = GetStateForOnlineFqids(allFqids);
                    fqidStateList = AddStateForOfflineFqids(fqidStateList, allFqids);
                    return fqidStateList;
                }
                catch (MIPException mipException)
                {
                    // Only MIPException is turned into an all-Unknown list here; a
                    // TimeoutException from WaitForStates propagates to the caller.
                    Log.Error("Could not get device status ", mipException);

                    return CreateUnknownFqidStateList(allFqids);
                }
                finally
                {
                    if (communicationFilter != null)
                    {
                        messageCommunication?.UnRegisterCommunicationFilter(communicationFilter);
                        communicationFilter = null;
                    }
                }
            }
        }

        #endregion Public Interface

        #region Private Methods

        /// <summary>
        /// Copies the online list, then appends an Unknown, disabled entry for each input FQID that
        /// has no equal FQID in it; for inputs A and B with only A matched, the result holds A as
        /// reported plus B as Unknown.
        /// </summary>
        private static List<FqidState> AddStateForOfflineFqids(IList<FqidState> fqidStateListIn, IList<FQID> allFqids)
        {
            var fqidStateList = fqidStateListIn.ToList();

            foreach (var fqid in allFqids)
            {
                if (!fqidStateList.Any(d => d.Fqid.Equals(fqid)))
                {
                    //this device was not included online, set as unknown
                    fqidStateList.Add(new FqidState()
                    {
                        Fqid = fqid,
                        DeviceStatus = DeviceStatus.Unknown,
                        IsDisabled = true
                    });
                }
            }

            return fqidStateList;
        }

        /// <summary>
        /// The first FQID's Kind is the only kind matched: item states of other kinds are skipped,
        /// and a mixed input list throws ArgumentException. Matching compares only ObjectId, and
        /// each matching pair adds one entry.
        /// </summary>
        private List<FqidState> GetStateForOnlineFqids(IList<FQID> allFqids)
        {
            var selectedDeviceKind = allFqids.FirstOrDefault()?.Kind;
            if (allFqids.Any(f => f.Kind != selectedDeviceKind))
            {
                throw new ArgumentException("Fqid-list must contain the same kind");
            }

            var fqidStates = new List<FqidState>();

            foreach (var item in allItemStates.ToList().Where(itemState => itemState.FQID.Kind == selectedDeviceKind))
            {
                allFqids.ToList().ForEach(fqid =>
                {
                    if (fqid.ObjectId.Equals(item.FQID.ObjectId))
                    {
                        fqidStates.Add(new FqidState()
                        {
                            Fqid = fqid,
                            DeviceStatus = GetStatus(item.State)
                        });
                    }
                });
            }

            return fqidStates;
        }

        private bool SetupStateReceiver()
        {
            // Without a master site ServerId there is no server to query, so the caller falls back
            // to Unknown states.
            if (EnvironmentManager.Instance.MasterSite?.ServerId is null)
            {
                Log.Error("Failed to get device states - no master site found");
                return false;
            }

            // Clearing the event and the captured exception before sending ensures WaitForStates
            // sees only the outcome of this request.
            receivedDeviceStateEvent.Reset();
            responseException = null;
            MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
            messageCommunication = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);
            if (messageCommunication is null)
            {
                Log.Error("Failed to get device states - could not retrieve MessageCommunication");
                return false;
            }

            // The filter is registered before the request is transmitted; otherwise a fast reply
            // could arrive with no handler, and the wait would time out.
            communicationFilter = messageCommunication.RegisterCommunicationFilter(
                new MessageReceiver(ProvideCurrentStateResponseHandler),
                new CommunicationIdFilter("MessageCommunication.ProvideCurrentStateResponse"));

            Message message = new Message("MessageCommunication.ProvideCurrentStateRequest");
            messageCommunication.TransmitMessage(message, null, null, null);
            return true;
        }

        private void WaitForStates()
        {
            // Waits at most 30 seconds for the handler; if no reply arrives it raises
            // TimeoutException, which GetStates maps to Unknown states.
            if (!receivedDeviceStateEvent.WaitOne(TimeSpan.FromSeconds(30)))
            {
                throw new TimeoutException();
            }

            // An exception captured on the handler's thread is raised here on the caller's thread.
            if (!(responseException is null))
            {
                throw responseException;
            }
        }

        /// <summary>
        /// Appends to the list it receives and returns that same list; each input device is
        /// compared with Equals against the devices already matched.
        /// </summary>
        private List<DeviceState> AddStateForOfflineDevices(List<DeviceState> deviceListIn, IList<Device> allDevices)
        {
            var deviceList = deviceListIn;

            foreach (var device in allDevices)
            {
                if (!deviceList.Any(d => d.Device.Equals(device)))
                {
                    //this device was not included online, set as unknown
                    deviceList.Add(new DeviceState()
                    {
                        Device = device,
                        DeviceStatus = DeviceStatus.Unknown,
                        IsDisabled = true
                    });
                }
            }

            return deviceList;
        }

        /// <summary>
        /// Matches only Hardware item states. A state matches a device when its ObjectId text,
        /// upper-cased, contains the upper-cased value of the device's "Id" property. The
        /// comparison therefore ignores case and also accepts a partial match.
        /// </summary>
        private List<DeviceState> GetStateForOnlineDevices(IList<Device> allDevices)
        {
            var deviceStates = new List<DeviceState>();

            foreach (var itemState in allItemStates.ToList().Where(itemState => itemState.FQID.Kind == Kind.Hardware))
            {
                foreach (var device in allDevices)
                {
                    // UserData is cast to a ConfigurationItem; any other type throws
                    // InvalidCastException, which GetStates rethrows.
                    var optimizerID = ((VideoOS.ConfigurationAPI.ConfigurationItem)device.UserData).Properties
                        .FirstOrDefault(c => c.Key == "Id");

                    if (optimizerID != null)
                    {
                        if (itemState.FQID.ObjectId.ToString().ToUpperInvariant()
                            .Contains(optimizerID.Value.ToUpperInvariant()))
                        {
                            deviceStates.Add(new DeviceState()
                            {
                                Device = device,
                                DeviceStatus = GetStatus(itemState.State)
                            });
                        }
                    }
                }
            }

            return deviceStates;
        }

        /// <summary>
        /// Maps the server's state text: "Responding" to OK, "Not Responding" to NotResponding, and
        /// any other text, including null, to Unknown.
        /// </summary>
        private DeviceStatus GetStatus(string state)
        {
            switch (state)
            {
                case "Responding":
                    return DeviceStatus.OK;
                case "Not Responding":
                    return DeviceStatus.NotResponding;
                default:
                    return DeviceStatus.Unknown;
            }
        }

        /// <summary>
        /// Fallback list in which every device is Unknown; IsDisabled stays false here, unlike the
        /// entries added for devices missing from a reply.
        /// </summary>
        private List<DeviceState> CreateUnknownDeviceStateList(IList<Device> deviceList)
        {
            var deviceStateList = new List<DeviceState>();
            foreach (Device device in deviceList)
            {
                deviceStateList.Add(new DeviceState()
                {
                    Device = device,
                    DeviceStatus = DeviceStatus.Unknown
                });
            }

            return deviceStateList;
        }
        private List<FqidState> CreateUnknownFqidStateList(IList<FQID> fqidList)
        {
            var fqidStateList = new List<FqidState>();
            foreach (FQID fqidItem in fqidList)
            {
                fqidStateList.Add(new FqidState()
                {
                    Fqid = fqidItem,
                    DeviceStatus = DeviceStatus.Unknown
                });
            }

            return fqidStateList;
        }

        private object ProvideCurrentStateResponseHandler(Message message, FQID dest, FQID source)
        {
            try
            {
                // Only a Collection<ItemState> payload replaces the cached states; any other
                // payload keeps the previous list but still ends the wait.
                if (message.Data is System.Collections.ObjectModel.Collection<ItemState> nCollection)
                {
                    allItemStates = nCollection.ToList();
                }
            }
            catch (Exception ex)
            {
                responseException = ex;
            }

            // Signals in every case so the waiting caller wakes instead of timing out.
            receivedDeviceStateEvent.Set();
            return null;
        }
        #region IDisposable Support

        private bool disposedValue;
        /// <summary>
        /// Disposes only the wait handle; calls after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    receivedDeviceStateEvent.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
        #endregion Private Methods
    }
}
