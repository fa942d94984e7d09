/*
 * Answers device-discovery requests by running a local network scan and streaming the matching
 * devices back in batches. Each request cancels the previous request's token source and starts a
 * new scan. Every device the scan finds becomes a DeviceInfo and goes onto a queue. A loop drains
 * that queue, filters by name and sends a numbered response part about once a second. After five
 * minutes, or when the request's own token is cancelled, the loop sends a final part flagged as
 * last. The token source and queue fields are shared by the current request, the scan callback and
 * Dispose.
 */
using Telvonex.ApplicationTracking;
using Telvonex.DeviceDiscovery.Bonjour;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage;
using Telvonex.OptimizerCommon.Util.Data;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.DeviceDiscovery
{
    [Localizable(false)]
    public class DeviceDiscoveryServer : IDeviceDiscoveryServer
    {
        private readonly SimpleMessageServer<DeviceDiscoveryData> simpleMessageServer;
        /// <summary>
        /// Upper bound on how long one request keeps scanning and streaming before its token source
        /// fires.
        /// </summary>
        private readonly TimeSpan discoveryDuration = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Serves both as the longest wait for one queued device and as the minimum gap between two
        /// sent batches.
        /// </summary>
        private readonly TimeSpan batchSendInterval = TimeSpan.FromSeconds(1);

        private DataQueue<DeviceInfo> deviceInfoQueue;
        private CancellationTokenSource cts;
        private bool disposedValue;

        public DeviceDiscoveryServer()
        {
            simpleMessageServer = new SimpleMessageServer<DeviceDiscoveryData>(OptimizerMessages.DeviceDiscovery);

            simpleMessageServer.OnMessageReceived += SimpleMessageServer_OnMessageReceived;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    simpleMessageServer.OnMessageReceived -= SimpleMessageServer_OnMessageReceived;
                    simpleMessageServer.Dispose();

                    // Cancelling first ends any running send loop through its linked token before
                    // the queue that loop reads is disposed.
                    cts?.Cancel();
                    cts?.Dispose();
                    deviceInfoQueue?.Dispose();
                }

                disposedValue = true;
            }
        }

        #endregion

        private void SimpleMessageServer_OnMessageReceived(object sender, DataReceivedEventArgs<DeviceDiscoveryData> e)
        {
            Log.Debug($"Server: New device discovery request from {e.Source.ObjectId} " +
                $"(filter: '{e.Data.Parameters.FilterText}' cookie: {e.Cookie}).");

            // A new request supersedes the previous one. Cancelling the old source ends that
            // request's send loop, which then sends its last part. The replacement source is
            // created inside HandleDiscoveryRequestAsync.
            cts?.Cancel();
            cts?.Dispose();

            // Not awaited, so the event handler returns at once; the tracker observes the task.
            HandleDiscoveryRequestAsync(e.Data.Parameters, e.Cookie, e.CancellationToken)
                .Track(Tracker.Instance, "Handle discovery request");
        }

        private async Task HandleDiscoveryRequestAsync(DeviceDiscoveryParameters parameters, string cookie, CancellationToken ct)
        {
            var discoverDevices = new DiscoverDevices();

            try
            {
                cts = new CancellationTokenSource();
                // The linked token fires on whichever comes first: the request's own cancellation,
                // or this source, which CancelAfter trips after five minutes and a newer request
                // cancels directly.
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, cts.Token);

                cts.CancelAfter(discoveryDuration);
                ct = linkedCts.Token;

                deviceInfoQueue?.Dispose();
                deviceInfoQueue = new DataQueue<DeviceInfo>(int.MaxValue);

                discoverDevices.OnDeviceInfo += DiscoverDevices_OnDeviceInfo;

                // The scan runs unawaited and reports through OnDeviceInfo. The send loop below
                // decides when the request ends, and the same token also stops the scan.
                discoverDevices.GetDevicesAsync(ct)
                    .Track(Tracker.Instance, "Discovery devices");

                await SendDeviceInfoAsync(cookie, parameters.FilterText, ct);
            }
            catch (OperationCanceledException)
            {
                // Do nothing for cancel exceptions.
            }
            catch (Exception ex)
            {
                Log.Error("An error occurred when handling a device discovery request", ex);

                simpleMessageServer.SendError(ex, cookie);
            }
            finally
            {
                discoverDevices.OnDeviceInfo -= DiscoverDevices_OnDeviceInfo;
                Log.Debug($"Server: Device discovery request completed (cookie: {cookie})");
            }
        }

        private void DiscoverDevices_OnDeviceInfo(object sender, DeviceInfoEventArgs e)
        {
            try
            {
                // HttpApi or ApiDiscovery marks a VAPIX device, while only ApiDiscovery counts as
                // discovery support. For example, a device with only the HttpApi flag gets true
                // for the first and false for the second.
                var isVapixDevice = e.Device.VapixApi.HasFlag(VapixApiType.HttpApi)
                    || e.Device.VapixApi.HasFlag(VapixApiType.ApiDiscovery);
                var hasApiDiscoverySupport = e.Device.VapixApi.HasFlag(VapixApiType.ApiDiscovery);

                var deviceInfo = new DeviceInfo(
                    e.Device.Id,
                    e.Device.NiceName,
                    e.Device.IpV4Address?.ToString(),
                    e.Device.IpV6Address?.ToString(),
                    e.Device.HttpPort,
                    e.Device.HttpsPort,
                    e.Device.SerialNumber,
                    e.Device.MacAddress,
                    e.Device.IpV4NetworkInterfaceAddress?.ToString(),
                    e.Device.IpV6NetworkInterfaceAddress?.ToString(),
                    isVapixDevice,
                    hasApiDiscoverySupport);

                // The queue may already have been disposed by a newer request or by Dispose. That
                // case is swallowed below because the request it belonged to is over.
                deviceInfoQueue.Enqueue(deviceInfo);
            }
            catch (ObjectDisposedException)
            {
                // Do nothing. The process is already completed.
            }
            catch (Exception e1)
            {
                Log.Error("Failed to enqueue new device info. " + e1.Message);
            }
        }

        /// <summary>
        /// Gathers matching devices and sends them as numbered parts until the token is cancelled.
        /// Each pass waits up to one second for a device. Once the batch is non-empty and more than
        /// a second has passed since the last send, the batch goes out and the part index
        /// increases. Example: a device arriving at 0.3 s is held, the next one-second wait times
        /// out at about 1.3 s, and part 0 goes out with that one device.
        /// </summary>
        private async Task SendDeviceInfoAsync(string cookie, string filterText, CancellationToken ct)
        {
            var batch = new System.Collections.Generic.List<DeviceInfo>();
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var currentPartIndex = 0;

            while (!ct.IsCancellationRequested)
            {
                bool success;
                DeviceInfo newDeviceInfo;
                try
                {
                    (success, newDeviceInfo) = await deviceInfoQueue.TryDequeueAsync(batchSendInterval, ct);
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                // A failed dequeue only means the one-second wait ran out. The flush check below
                // still runs, so a held batch is not left waiting for another device.
                if (success && IsMatch(newDeviceInfo, filterText))
                {
                    batch.Add(newDeviceInfo);
                }

                if (batch.Any() && stopwatch.Elapsed > batchSendInterval)
                {
                    simpleMessageServer.SendResponse(new DeviceDiscoveryData(null, new DeviceDiscoveryResponse(batch)), cookie, currentPartIndex++, false);

                    stopwatch.Restart();
                    batch.Clear();
                }
            }

            // Always sent after the loop, even with an empty batch, so the client receives a part
            // flagged as last under the next index.
            simpleMessageServer.SendResponse(new DeviceDiscoveryData(null, new DeviceDiscoveryResponse(batch)), cookie, currentPartIndex, true);
        }

        private bool IsMatch(DeviceInfo deviceInfo, string filterText)
        {
            // A null or blank filter matches every device. Otherwise the filter must appear in
            // NiceName as a case-insensitive substring, so "cam" matches "Front Camera".
            if (string.IsNullOrWhiteSpace(filterText)) { return true; }

            return deviceInfo.NiceName.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
