/*
 * Finds which server holds video objects for which device, then queries those servers for objects
 * in requested time ranges. UpdateServerInfoAsync must finish first: it fills a device-to-server
 * directory and per-device reports from discovery responses and sets IsServerInfoLoaded, which
 * StartAsync requires before sending a data query. StartAsync sends one query to each distinct
 * server of the requested devices under a fresh request cookie. Client_OnResponseReceived passes
 * matching result pages to OnObjectsFound, tagged with the caller's session cookie, and adds each
 * device report into the search report that StartAsync returns.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.SystemControl.Communication;
using Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage;
using Telvonex.OptimizerCommon.Util;
using Telvonex.OptimizerCommon.Util.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    public class VideoObjectDatabaseReader : IVideoObjectSource
    {
        private readonly int discoveryTimeoutSec;
        private readonly int searchTimeoutSec;
        private readonly int pageSize;

        private SearchReport searchReport;
        private object sessionCookie;
        /// <summary>
        /// Device id mapped to the server that first reported it in discovery; ServerCount counts
        /// the distinct servers here.
        /// </summary>
        private readonly Dictionary<DeviceId, FQID> serverDirectory = new Dictionary<DeviceId, FQID>();
        /// <summary>
        /// Per-device reports from discovery; GetAvailableDeviceParameters uses their DataRanges.
        /// </summary>
        private readonly Dictionary<DeviceId, DeviceReport> deviceReports = new Dictionary<DeviceId, DeviceReport>();

        /// <summary>
        /// Identifies the current data query; responses carrying any other cookie are ignored.
        /// </summary>
        private string requestCookie;
        /// <summary>
        /// Keeps response handling and the removal of the handler in StartAsync from running at the
        /// same time.
        /// </summary>
        private readonly object handleResponseLock = new object();

        public VideoObjectDatabaseReader(int pageSize = 10000, int searchTimeoutSec = 60, int discoveryTimeoutSec = 10)
        {
            this.pageSize = pageSize;
            this.searchTimeoutSec = searchTimeoutSec;
            this.discoveryTimeoutSec = discoveryTimeoutSec;
        }

        public event EventHandler<VideoObjectsFoundEventArgs> OnObjectsFound;

        public bool IsServerInfoLoaded { get; private set; }

        public int ServerCount => serverDirectory.Values.Distinct().Count();

        public async Task UpdateServerInfoAsync(TimeSpan timeout, CancellationToken ct)
        {
            // Previous discovery results are discarded even when the feature flag is off, which
            // leaves the directory empty.
            serverDirectory.Clear();
            deviceReports.Clear();

            if (FeatureFlags.ForensicServerSearch)
            {
                try
                {
                    var directoryClient = new SimpleMessageClient<VideoObjectQueryData>(OptimizerMessages.VideoObjectQuery);
                    directoryClient.OnResponseReceived += (s, e) =>
                    {
                        if ((MessageType)e.Data.MessageType == MessageType.DiscoveryResult)
                        {
                            foreach (var kv in e.Data.Result.DeviceReports)
                            {
                                var deviceId = kv.Key;
                                var deviceReport = kv.Value;

                                // The first server to report a device wins; later servers for the
                                // same device are only logged.
                                if (!serverDirectory.ContainsKey(deviceId))
                                {
                                    serverDirectory[deviceId] = e.Source;
                                    deviceReports[deviceId] = deviceReport;
                                }
                                else
                                {
                                    Log.Warn($"Data from device ({deviceId}) is available from multiple servers");
                                }
                            }
                        }
                    };

                    var request = new VideoObjectQueryData(new SafeEnum<MessageType>(MessageType.DiscoveryQuery));
                    var cookie = Guid.NewGuid().ToString();

                    // The timeout is rounded up to whole seconds, so 2.5 s becomes 3. Unlike the
                    // data query, no server list is passed for discovery.
                    await directoryClient.SendMessageAsync(request, null, true, (int)Math.Ceiling(timeout.TotalSeconds), cookie, ct);
                }
                catch (MIPException e)
                {
                    Log.Error($"An error occurred when updating video object server list: {e.Message}");
                }
            }

            // Set even after a MIPException or with the flag off, so StartAsync goes ahead with
            // whatever the directory holds.
            IsServerInfoLoaded = true;
        }

        public List<DeviceParameters> GetAvailableDeviceParameters(List<DeviceParameters> targetDeviceParametersList)
        {
            var selectedDeviceParams = new List<DeviceParameters>();
            foreach (var targetDeviceParameters in targetDeviceParametersList)
            {
                var availableDeviceReport = deviceReports
                    .FirstOrDefault(p => p.Key == targetDeviceParameters.DeviceId).Value;

                if (availableDeviceReport != null)
                {
                    // The requested ranges are cut down to where the device has data. Devices
                    // without a discovery report are left out, so the result can be shorter than
                    // the input.
                    var deviceIntersectTimeRange = targetDeviceParameters.TimeRanges
                        .Intersection(availableDeviceReport.DataRanges);

                    selectedDeviceParams.Add(new DeviceParameters(targetDeviceParameters.Device, deviceIntersectTimeRange));
                }
            }

            return selectedDeviceParams;
        }

        public async Task<SearchReport> StartAsync(
            SearchParameters searchParameters,
            CancellationToken ct = default)
        {
            sessionCookie = searchParameters.Cookie;

            searchReport = new SearchReport(searchParameters.DeviceParameters.Select(d => d.Device));

            // When every device's ranges are empty, the empty report is returned with no server
            // contact and no load check.
            var anySearchParams = searchParameters.DeviceParameters.Any(p => !p.TimeRanges.IsEmpty);
            if (!anySearchParams)
            {
                return searchReport;
            }

            if (!IsServerInfoLoaded)
            {
                throw new Exception("Server information is not loaded");
            }

            var client = new SimpleMessageClient<VideoObjectQueryData>(OptimizerMessages.VideoObjectQuery);

            try
            {
                client.OnResponseReceived += Client_OnResponseReceived;

                // Distinct makes each server get a single request covering all the devices. A
                // device missing from the directory makes the indexer throw, and the general catch
                // below logs it.
                var servers = searchParameters.DeviceParameters.Select(d => serverDirectory[d.DeviceId]).Distinct();

                var videoObjectQueryParameters = new VideoObjectQueryParameters(searchParameters.DeviceParameters, searchParameters.AscendingOrder, pageSize);
                var request = new VideoObjectQueryData(new SafeEnum<MessageType>(MessageType.DataQuery), videoObjectQueryParameters);

                // A new cookie per search makes late responses to earlier searches fail the check
                // in Client_OnResponseReceived.
                requestCookie = Guid.NewGuid().ToString();

                await client.SendMessageAsync(request, servers, true, searchTimeoutSec, requestCookie, ct);
            }
            catch (SimpleMessageClientException ex)
            {
                Log.Error("An error occurred. " + ex.Message);
                foreach (var kv in ex.SourceErrors)
                {
                    Log.Error(kv.Key.ServerId.ServerHostname + ": " + kv.Value.Message);
                }
            }
            catch (TimeoutException)
            {
                Log.Error("Timeout");
            }
            catch (Exception ex)
            {
                // Flattening the aggregate logs its first inner exception instead of the wrapper.
                if (ex is AggregateException aex)
                {
                    ex = aex.Flatten().InnerException;
                }

                Log.Error("Communication error", ex);
            }
            finally
            {
                // Taking the lock waits for any handler call already in progress before the
                // handler is removed.
                lock (handleResponseLock)
                {
                    client.OnResponseReceived -= Client_OnResponseReceived;
                }
            }

            // Also returned after failures, holding whatever reports arrived before the error.
            return searchReport;
        }

        private void Client_OnResponseReceived(object sender, DataReceivedEventArgs<VideoObjectQueryData> e)
        {
            lock (handleResponseLock)
            {
                if (e.Cookie != requestCookie)
                {
                    return;
                }

                switch ((MessageType)e.Data.MessageType)
                {
                    case MessageType.DataResult:
                        var queryResult = e.Data.Result;
                        if (queryResult != null)
                        {
                            // Objects go out tagged with the session cookie from the search
                            // parameters, not the internal request cookie.
                            OnObjectsFound.Invoke(this, new VideoObjectsFoundEventArgs(queryResult.VideoObjects, sessionCookie));

                            foreach (var kv in queryResult.DeviceReports)
                            {
                                // Reports from several pages or servers add up through
                                // DeviceReport's + operator.
                                searchReport.DeviceReports[kv.Key] += kv.Value;
                            }
                        }

                        break;
                }
            }
        }
    }
}
