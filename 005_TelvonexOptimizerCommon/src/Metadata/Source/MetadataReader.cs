using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Util.Data;

using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public abstract class MetadataReader
    {
        private readonly MetadataParser metadataParser;

        public event EventHandler<MetadataProgressEventArgs> SearchedRangeChanged;
        public event EventHandler<SearchCompletedEventArgs> SearchCompleted;
        public event EventHandler<SimpleEventDataEventArgs> OnSimpleEvent;
        public event EventHandler<VideoFrameObjectEventArgs> OnVideoFrameObject;
        public event EventHandler<VideoObjectTreeEventArgs> OnVideoObjectTree;
        public event EventHandler<TracksEventArgs> OnConsolidatedMetadataTracks;
        public event EventHandler<MetadataEventArgs> OnMetadataEvent;

        public abstract SearchedRangeCollection SearchedRanges { get; }

        public MetadataReader()
        {
            metadataParser = new MetadataParser();
            metadataParser.OnSimpleEvent += (o, e) => OnSimpleEvent?.Invoke(o, e);
            metadataParser.OnVideoFrameObject += (o, e) => OnVideoFrameObject?.Invoke(o, e);
            metadataParser.OnVideoObjectTree += (o, e) => OnVideoObjectTree?.Invoke(o, e);
            metadataParser.OnConsolidatedMetadataTracks += (o, e) => OnConsolidatedMetadataTracks?.Invoke(o, e);
        }

        public virtual Task<SearchedRangeCollection> StartAsync(SearchParameters searchParameters, CancellationToken ct = default)
        {
            // N.B. ::Task.WhenAll() doesn't wait for tasks to complete if one of them gets an exception. Log each task instead.
            var deviceStarters = searchParameters.DeviceParameters.Select(p =>
                Task.Run(() => ReadDeviceMetadataAsync(p, searchParameters.AscendingOrder, searchParameters.Cookie, ct), ct).ContinueWith(LogDeviceException)
            ).ToList();

            var lastScan = Task.Run(() =>
            {
                SearchedRangeCollection previous = null;
                while (true)
                {
                    var result = SearchedRanges;
                    var progress = result.IntersectAgainst(searchParameters);

                    // Report only if needed
                    if (!result.Equals(previous))
                    {
                        SearchedRangeChanged?.Invoke(this, new MetadataProgressEventArgs(progress));
                    }

                    // Every device task must be completed
                    if (deviceStarters.All(t => t.IsCompleted))
                    {
                        // Final report
                        SearchCompleted?.Invoke(this, new SearchCompletedEventArgs(!ct.IsCancellationRequested, result));
                        break;
                    }

                    previous = result;
                    Thread.Sleep(200);
                }

                return previous;
            }, ct);

            return Task.WhenAll(deviceStarters).ContinueWith(_ => lastScan.Result, ct);
        }

        private void LogDeviceException(Task t)
        {
            // Cancellation of m_cst happens routinely and without exception, so we don't catch & log.
            if (t.Exception?.InnerException != null && t.Exception.InnerException is not OperationCanceledException)
            {
                // Log the metadata search error
                string deviceName = MetadataRegex.MatchDeviceFromDeviceParameters().Match(t.Exception.InnerException.StackTrace).Value;
                string exceptionMessage = t.Exception.InnerException is MIPException ?
                    "MIP Exception occurred while fetching Metadata" :
                    $"{t.Exception.InnerException.GetType()} occurred while fetching Metadata";
                Log.Error($"Error in Device {deviceName}: {exceptionMessage}", t.Exception.InnerException);

                // Inject the search completed event to avoid getting the client stuck in a loading state forever
                // The search range collection will be incomplete, but the call to IntersectAgainst() will basically intersect against an empty range collection, resulting in a search that never completes, and hence the result is that the client will be locked in an infinite loading state
                SearchCompleted?.Invoke(this, new SearchCompletedEventArgs(false, new SearchedRangeCollection()));
            }
        }

        protected abstract Task<TimeRangeCollection> ReadDeviceMetadataAsync(DeviceParameters deviceParameters, bool ascendingOrder, object cookie, CancellationToken ct);

        protected void FireMetadataEvent(MetadataEventArgs e)
        {
            OnMetadataEvent?.Invoke(this, e);

            // Hook to metadata parser to extract searchable data
            metadataParser.Parse(e.Data, e.VmsUtcTime, e.Device, e.Cookie);
        }
    }
}
