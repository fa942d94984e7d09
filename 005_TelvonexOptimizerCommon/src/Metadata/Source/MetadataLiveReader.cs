using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Util.Data;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using VideoOS.Platform;
using VideoOS.Platform.Live;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public class MetadataLiveReader : MetadataReader
    {
        private readonly Dictionary<MetadataLiveSource, LiveStreamContext> streamMap = new Dictionary<MetadataLiveSource, LiveStreamContext>();

        // MetadataLiveReader handles a single device at a time, requiring
        // a new instance for each device to provide multi-device metadata.
        // Since we're only interested in live metadata, which comes in at irregular
        // intervals but is guaranteed to be monotonic increasing, we can simplify
        // reporting search progress and detecting search completion.
        // The idea is to assign no search ranges at the start, and then using the end time
        // of the last received packet as the available search range. If the search is ever stopped,
        // this will be the actual end-time for the active search, unless the metadatasource has caught up
        // to the present time. The former requires checking if cancellation has been set, and the latter
        // requires comparing the last packet received time against UtcNow.
        internal class LiveStreamContext
        {
            public LiveStreamContext(object cookie, DeviceParameters deviceParameters)
            {
                Cookie = cookie;
                DeviceParameters = deviceParameters;
                TimeRange = TimeRange.Empty;
                ErrorCount = 0;
            }
            public object Cookie { get; }

            public DeviceParameters DeviceParameters { get; }

            public TimeRange TimeRange { get; set; }

            public int ErrorCount { get; set; }
        }

        public override SearchedRangeCollection SearchedRanges => new SearchedRangeCollection(
            streamMap.Values.ToList().ToDictionary(
                s => s.DeviceParameters.DeviceId,
                s => CreateSearchedRange(s)));

        public override Task<SearchedRangeCollection> StartAsync(SearchParameters searchParameters, CancellationToken ct = default)
        {
            streamMap.Clear();
            return base.StartAsync(searchParameters, ct);
        }

        protected override async Task<TimeRangeCollection> ReadDeviceMetadataAsync(DeviceParameters deviceParameters, bool ascendingOrder, object cookie, CancellationToken ct)
        {
            MetadataLiveSource metadataSource = null;
            if (!ascendingOrder)
            {
                throw new ArgumentException("Only ascending order is supported for live streams");
            }

            if (!deviceParameters.TimeRanges.IsEmpty)
            {
                throw new ArgumentException("Time range is not supported for live streams");
            }

            try
            {
                metadataSource = new MetadataLiveSource(deviceParameters.Device);
                streamMap.Add(metadataSource, new LiveStreamContext(cookie, deviceParameters));

                // Assume to today for now.
                streamMap[metadataSource].TimeRange = new TimeRange(DateTime.UtcNow, DateTime.UtcNow);
                metadataSource.LiveModeStart = true;
                metadataSource.LiveContentEvent += MetadataLiveSource_LiveContentEvent;
                metadataSource.Init();

                
                // Note: If we add support for an ending block time in the future,
                // this is where the conditional check for exiting the loop can be implemented.
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(int.MaxValue, ct); // Hack to obey the passed cancellation from here onwards, since Task.Delay throws if ct is cancelled.
                    }
                    catch (TaskCanceledException)
                    {
                        // Do nothing. ct will be cancelled at this point, and we'll exit the loop.
                    }
                }

                return CreateSearchedRange(streamMap[metadataSource]);
            }
            catch (MIPException ex)
            {
                Log.Error($"Failed to retrieve live metadata from {deviceParameters.Device.Name}", ex);
                return new TimeRangeCollection();
            }
            finally
            {
                if (metadataSource != null)
                {
                    // Avoid race condition in MetadataLiveSource_LiveContentEvent
                    lock (metadataSource)
                    {
                        metadataSource.LiveContentEvent -= MetadataLiveSource_LiveContentEvent;
                        metadataSource.Close();
                        streamMap.Remove(metadataSource);
                    }
                }
            }
        }

        private TimeRangeCollection CreateSearchedRange(LiveStreamContext s)
        {
            return new TimeRangeCollection(s.TimeRange + DateTime.UtcNow);
        }

        private void MetadataLiveSource_LiveContentEvent(MetadataLiveSource sender, MetadataLiveContent e)
        {
            lock (sender)
            {
                try
                {
                    // Note: We currently don't provide any way to re-address the VmsUtcTimestamp within simple events from this client for live events.
                    // If such support is introduced, make sure to use a separate DateTime object for the assignment.
                    // When invoking FireMetadataEvent, use the original timestamp. This best preserves the intended event time.

                    if (e.Content != null)
                    {
                        string metadata = e.Content.GetMetadataString();
                        FireMetadataEvent(new MetadataEventArgs(
                            e.BeginTime.ToUniversalTime(),
                            streamMap[sender].DeviceParameters.Device,
                            metadata,
                            streamMap[sender].Cookie));
                        streamMap[sender].TimeRange += e.BeginTime; 
                    }
                }
                catch (Exception ex)
                {
                    // We really don't want to miss out on anything here, but given that there
                    // is explicit support for switching between other MetadataSources we
                    // can take some measures to avoid crashing/failing entirely here.

                    // The error count is kept per stream to avoid potential spam to appinsights
                    // from a device that sends faulty metadata.
                    if (streamMap[sender].ErrorCount++ == 0)
                    {
                        Tracker.Instance.TrackError("Live Metadata Content Error", ex);
                    }
                }
            }
        }
    }
}
