/*
 * Replays recorded metadata for one device on a worker task. For each requested range it opens a
 * fresh playback source and walks packets forwards from the start or backwards from the end. Each
 * in-bounds packet goes through FireMetadataEvent, and the covered span is recorded. A walk stops
 * at the range's far edge, on cancellation, when packets run out, or when a timestamp jumps over a
 * minute against the walk direction. A MIPException is logged and ends the whole read, returning
 * the spans finished so far.
 */
using Telvonex.LoggerRegistryConfig;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using VideoOS.Platform;
using VideoOS.Platform.Data;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public class MetadataPlaybackReader : MetadataReader
    {
        public override SearchedRangeCollection SearchedRanges
        {
            get { throw new InvalidOperationException("Not implemented for playback"); }
        }

        protected override Task<Util.Data.TimeRangeCollection> ReadDeviceMetadataAsync(DeviceParameters deviceParameters, bool ascendingOrder, object cookie, CancellationToken ct)
        {
            // With no ranges there is nothing to read, so a completed task with an empty
            // collection is returned and no worker starts.
            if (deviceParameters.TimeRanges.IsEmpty)
            {
                return Task.FromResult(new Util.Data.TimeRangeCollection());
            }

            // ct is checked between packets and not passed to Task.Run, so cancellation ends a
            // walk but still returns a result.
            return Task.Run(() =>
            {
                var searchedSpanCollection = new Util.Data.TimeRangeCollection();

                Item device = deviceParameters.Device;
                MetadataPlaybackSource metadataSource = null;
                try
                {
                    // Descending order walks the ranges last to first, and Enumerable.Reverse
                    // leaves TimeRanges.Items unaltered.
                    IEnumerable<Util.Data.TimeRange> ranges = ascendingOrder ? deviceParameters.TimeRanges.Items : Enumerable.Reverse(deviceParameters.TimeRanges.Items);
                    foreach (var timeRange in ranges)
                    {
                        var from = timeRange.From.ToUniversalTime();
                        var to = timeRange.To.ToUniversalTime();

                        // prevJump holds the last delivered timestamp and starts at the edge the
                        // walk begins from.
                        DateTime prevJump = ascendingOrder ? from : to; // Current frame, that is trying to jump to something else

                        // Each range gets a fresh source. The previous one is closed here, and the
                        // last one is closed in finally.
                        metadataSource?.Close();
                        metadataSource = new MetadataPlaybackSource(device);
                        metadataSource.Init();

                        if (ascendingOrder)
                        {
                            MetadataPlaybackData item = metadataSource.GetNext(from);
                            while (!ct.IsCancellationRequested && item != null)
                            {
                                var vmsTimestamp = item.DateTime.ToUniversalTime();

                                // This is negative when the packet is older than prevJump. For
                                // example, prevJump 10:05:00 and a packet at 10:03:30 give -1:30,
                                // which stops the walk, while 10:04:30 gives -0:30 and is
                                // tolerated.
                                var timespan = vmsTimestamp - prevJump;
                                if (vmsTimestamp > to)
                                {
                                    break;
                                }
                                else if (timespan < TimeSpan.FromMinutes(-1))
                                {
                                    Log.Error($"Non sequential timestamps detected on {device.Name} " +
                                        $"(jump size: {timespan}). Aborting to avoid looping.");
                                    break;
                                }
                                else if (vmsTimestamp >= from)
                                {
                                    // Only packets at or after from reach this branch. Earlier
                                    // ones are skipped without moving prevJump.
                                    var metadata = item.Content.GetMetadataString();
                                    FireMetadataEvent(new MetadataEventArgs(vmsTimestamp, device, metadata, cookie));
                                    prevJump = vmsTimestamp;
                                }

                                item = metadataSource.GetNext();
                            }

                            // Without cancellation the whole range counts as searched even if
                            // packets ran out early. When cancelled, the span ends at the last
                            // delivered packet, or at from if none was delivered.
                            searchedSpanCollection.Add(new Util.Data.TimeRange(ClampToNow(from), ClampToNow(ct.IsCancellationRequested ? prevJump : to)));
                        }
                        else
                        {
                            // This mirrors the forward walk from the range end. A packet newer
                            // than prevJump by over a minute aborts it.
                            MetadataPlaybackData item = metadataSource.GetAtOrBefore(to);
                            while (!ct.IsCancellationRequested && item != null)
                            {
                                var vmsTimestamp = item.DateTime.ToUniversalTime();

                                var timespan = prevJump - vmsTimestamp;
                                if (vmsTimestamp < from)
                                {
                                    break;
                                }
                                else if (timespan < TimeSpan.FromMinutes(-1))
                                {
                                    Log.Error($"Non sequential timestamps detected on {device.Name} " +
                                        $"(jump size: {timespan}). Aborting to avoid looping.");
                                    break;
                                }
                                else if (vmsTimestamp <= to)
                                {
                                    var metadata = item.Content.GetMetadataString();
                                    FireMetadataEvent(new MetadataEventArgs(vmsTimestamp, device, metadata, cookie));
                                    prevJump = vmsTimestamp;
                                }

                                item = metadataSource.GetPrevious();
                            }

                            // When cancelled, the span starts at the last delivered packet, or at
                            // to if none was delivered.
                            searchedSpanCollection.Add(new Util.Data.TimeRange(ClampToNow(ct.IsCancellationRequested ? prevJump : from), ClampToNow(to)));
                        }
                    }
                }
                catch (MIPException ex)
                {
                    Log.Error($"Failed to retrieve metadata from {device.Name}", ex);
                }
                finally
                {
                    // The last source is closed here, also after an exception.
                    metadataSource?.Close();
                }

                return searchedSpanCollection;
            });
        }

        private DateTime ClampToNow(DateTime timeUtc)
        {
            // On remote systems, we may end up with a few milliseconds difference between local time and the Management Server's time.
            // Smart Client relies on the time reported from the Recording Server, hence it'll typically be below the local time.
            // Limit to DateTime.UtcNow.
            // This doesn't have much affect on the Metadata Reader itself, but is mostly done to improve search completion logic for the Data Comparer.
            return new DateTime(Math.Min(DateTime.UtcNow.Ticks, timeUtc.Ticks), DateTimeKind.Utc);
        }
    }
}
