/*
 * Keeps video objects in memory, grouped into 15-minute bins keyed by start time, and counts them
 * per device next to a per-device report of searched and data ranges. AddOrMergeIfExists looks for
 * an object with the same id in the two bins around its start time. It merges the two with
 * MergeVideoObjects and files the result by its new start time. GetObjects reads the bins that
 * cover each requested device time range and returns the matches sorted by start time. Prune drops
 * devices that are no longer requested, along with objects and ranges outside the requested
 * ranges, and Reset empties everything.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Util;
using Telvonex.OptimizerCommon.Util.Data;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    public class VideoObjectCache
    {
        /// <summary>
        /// Held by adds, prunes and resets, so a remove-merge-add sequence and the per-device
        /// counts change together.
        /// </summary>
        private readonly object addLock = new object();

        /// <summary>
        /// The amount of time to be contained in one time bin (bucket)
        /// </summary>
        private readonly TimeSpan timeBinSize;

        /// <summary>
        /// Contains a number of bins, where each bin represents a time span of <see cref="timeBinSize"/>.
        /// Inside each time bin we store the video objects having their starttimes fall in to this time span.
        /// </summary>
        private readonly ConcurrentDictionary<int, ConcurrentDictionary<SourceObjectId, VideoObject>> timeFrameBins = new ConcurrentDictionary<int, ConcurrentDictionary<SourceObjectId, VideoObject>>();
        /// <summary>
        /// Number of distinct objects per device. It goes up only when an add is not a merge, goes
        /// down in RemoveObjects, and is removed entirely when Prune drops the device;
        /// VideoObjectCount sums it.
        /// </summary>
        private readonly ConcurrentDictionary<DeviceId, long> deviceObjectCounts = new ConcurrentDictionary<DeviceId, long>();
        /// <summary>
        /// Accumulated report per device, combined by AddDeviceReport; its keys decide which
        /// devices SearchReport lists and which ones Prune inspects.
        /// </summary>
        private readonly Dictionary<DeviceId, DeviceReport> deviceReports = new Dictionary<DeviceId, DeviceReport>();

        public VideoObjectCache()
        {
            // 15 minutes is 9,000,000,000 ticks, the divisor used by CalculateTimeBin and
            // GetBinTimeRange.
            timeBinSize = TimeSpan.FromMinutes(15);
        }

        public long VideoObjectCount => deviceObjectCounts.Values.Sum();

        public SearchReport SearchReport
        {
            get
            {
                var report = new SearchReport();
                // Only devices with a stored report appear, and each entry gets its object count
                // refreshed through GetDeviceReport.
                foreach (var deviceId in deviceReports.Keys)
                {
                    report.DeviceReports.TryAdd(deviceId, GetDeviceReport(deviceId));
                }

                return report;
            }
        }

        /// <summary>
        /// Add a (potentially merged) video object into the video cache.
        /// </summary>
        /// <returns>The added (potentially merged) video object.</returns>
        public VideoObject AddOrMergeIfExists(VideoObject videoObject)
        {
            var merged = false;

            // 7.5 minutes for the 15-minute bin.
            var halfOfTimeBin = new TimeSpan(timeBinSize.Ticks / 2);

            // bins with some time gap from current item, so that we can also look in to adjacent bins.
            // A video object with start time at a little gap from time frame boundary(a little to left or right),
            // may be affected by same event, but still be in different bins.
            var leftTimeBin = CalculateTimeBin(videoObject.StartTimeUtc - halfOfTimeBin);
            // The two probe times are exactly one bin width apart, so they land in the same bin or
            // in adjacent bins, and the object's own bin is always one of them. Example: a start 2
            // minutes past a boundary probes the previous bin and its own bin; a start 10 minutes
            // past probes its own bin and the next one.
            var rightTimeBin = CalculateTimeBin(videoObject.StartTimeUtc + halfOfTimeBin);

            // Get objects from dictionary later used in TryAdd call
            // to make lookup perf better. Use lock to avoid that another thread modifies dictionary
            // from other thread
            lock (addLock)
            {
                // The left bin is tried first, and the right bin only when the left one holds no
                // entry with this id, so at most one stored copy is merged. TryRemove takes the
                // old entry out before the merged object is re-added, because the earlier merged
                // start time may put it in a different bin.
                if (timeFrameBins.TryGetValue(leftTimeBin, out var objectDict)
                    && objectDict.TryRemove(videoObject.Id, out var old))
                {
                    videoObject = MergeVideoObjects(old, videoObject);
                    merged = true;
                }
                else if (timeFrameBins.TryGetValue(rightTimeBin, out objectDict)
                         && objectDict.TryRemove(videoObject.Id, out old))
                {
                    videoObject = MergeVideoObjects(old, videoObject);
                    merged = true;
                }

                // The object goes into the bin of its own (for a merge, earliest) start time. This
                // fails when that bin already holds the same id, an entry the probes above did not
                // remove.
                if (!AddIfNotExist(videoObject))
                {
                    throw new Exception("Video object already exists in cache");
                }

                // A merge replaces an object that is already counted, so only a new id raises the
                // device's count.
                if (!merged)
                {
                    deviceObjectCounts.AddOrUpdate(videoObject.Id.DeviceId, 1, (k, v) => v + 1);
                }

                return videoObject;
            }
        }

        /// <summary>
        /// Resets all internal state
        /// </summary>
        public void Reset()
        {
            lock (addLock)
            {
                deviceReports.Clear();
                deviceObjectCounts.Clear();
                timeFrameBins.Values.ToList().ForEach(d => d.Clear());
                timeFrameBins.Clear();
            }
        }

        public void AddDeviceReport(DeviceId deviceId, DeviceReport deviceReport)
        {
            if (deviceReports.ContainsKey(deviceId))
            {
                // Repeated reports for a device are combined with DeviceReport's + operator
                // instead of replacing the earlier one.
                deviceReports[deviceId] += deviceReport;
            }
            else
            {
                deviceReports[deviceId] = deviceReport;
            }
        }

        public DeviceReport GetDeviceReport(DeviceId deviceId)
        {
            if (deviceReports.ContainsKey(deviceId))
            {
                var report = deviceReports[deviceId];
                if (deviceObjectCounts.TryGetValue(deviceId, out var count))
                {
                    // The count comes from deviceObjectCounts, not from the report, and is written
                    // into the stored report before it is returned; a device with no counted
                    // objects gets 0.
                    report.ObjectCount = count;
                }
                else
                {
                    report.ObjectCount = 0;
                }

                return report;
            }

            // Unknown devices get a fresh empty report rather than null.
            return new DeviceReport();
        }

        public IEnumerable<VideoObject> GetObjects(SearchParameters searchParameters)
        {
            var objects = new List<VideoObject>();

            foreach (var deviceParameters in searchParameters.DeviceParameters)
            {
                foreach (var timeRange in deviceParameters.TimeRanges.Items)
                {
                    // Bins are walked from the one holding From through the one holding To,
                    // inclusive. Example: From 10:05 and To 10:40 visit the bins starting at
                    // 10:00, 10:15 and 10:30. The filter below then drops objects from other
                    // devices or starting outside 10:05–10:40.
                    for (var i = CalculateTimeBin(timeRange.From); i <= CalculateTimeBin(timeRange.To); i++)
                    {
                        if (timeFrameBins.TryGetValue(i, out var timeBinObjects))
                        {
                            var selected = timeBinObjects.Values.Where(v => v.Id.DeviceId == deviceParameters.DeviceId &&
                                                                           v.StartTimeUtc >= timeRange.From &&
                                                                           v.StartTimeUtc <= timeRange.To);
                            objects.AddRange(selected);
                        }
                    }
                }
            }

            // Sorting runs once over all devices and ranges, so the result is ordered by start
            // time across devices.
            if (searchParameters.AscendingOrder)
            {
                objects.Sort((a, b) => a.StartTimeUtc.CompareTo(b.StartTimeUtc));
            }
            else
            {
                objects.Sort((a, b) => b.StartTimeUtc.CompareTo(a.StartTimeUtc));
            }

            return objects;
        }

        public void Prune(SearchParameters searchParameters)
        {
            lock (addLock)
            {
                // Count before pruning, used below to log how many objects were removed.
                var cacheSize = VideoObjectCount;

                // ToList copies the entries, so deviceReports can be changed inside the loop.
                foreach (var directorySearchResult in deviceReports.ToList())
                {
                    var deviceId = directorySearchResult.Key;
                    var deviceReport = directorySearchResult.Value;

                    var deviceParameters = searchParameters.DeviceParameters.FirstOrDefault(p => deviceId == p.DeviceId);
                    // A cached device that is missing from the new search parameters loses all its
                    // objects, its report and its count.
                    if (deviceParameters == null)
                    {
                        // device should not exist
                        RemoveObjects(deviceId);
                        deviceReports.Remove(deviceId);
                        deviceObjectCounts.TryRemove(deviceId, out _);
                    }
                    else
                    {
                        // Ranges that were searched before but are not requested now. Their
                        // objects are removed and the ranges are taken out of both SearchedRanges
                        // and DataRanges.
                        var obsoleteRange = deviceReport.SearchedRanges - deviceParameters.TimeRanges;
                        RemoveObjects(deviceId, obsoleteRange);

                        // whatever else that is cached but is no longer relevant
                        deviceReport.SearchedRanges -= obsoleteRange;
                        deviceReport.DataRanges -= obsoleteRange;
                    }
                }

                var objectsRemoved = cacheSize - VideoObjectCount;
                if (objectsRemoved != 0)
                {
                    Log.Debug($"Cached pruned (removed: {objectsRemoved}, remaining: {VideoObjectCount})");
                }
            }
        }

        /// <summary>
        /// Try to add a video object in the cache if it does not exist already
        /// </summary>
        /// <returns>True if the item was added, otherwise false</returns>
        private bool AddIfNotExist(VideoObject videoObject)
        {
            // add to the correct bin
            var timeBin = CalculateTimeBin(videoObject.StartTimeUtc);
            var timeFrameBin = timeFrameBins.GetOrAdd(timeBin, t => new ConcurrentDictionary<SourceObjectId, VideoObject>());
            // Returns false without replacing anything when this bin already holds the id; other
            // bins are not checked.
            return timeFrameBin.TryAdd(videoObject.Id, videoObject);
        }

        /// <summary>
        /// Removes all objects corresponding to the device.
        /// </summary>
        /// <param name="timeRangesToPrune">if null, then all objects corresponding to the device with any timestamp are removed</param>
        private void RemoveObjects(DeviceId deviceId, TimeRangeCollection timeRangesToPrune = null)
        {
            if (timeRangesToPrune == null)
            {
                // Null means the whole DateTime range, so every bin overlaps and only the device
                // filter applies.
                timeRangesToPrune = new TimeRangeCollection(DateTime.MinValue.ToUniversalTime(), DateTime.MaxValue.ToUniversalTime());
            }

            foreach (var timeFrameBin in timeFrameBins)
            {
                var binTimeRange = GetBinTimeRange(timeFrameBin.Key);
                // An overlap test against the bin's inclusive range skips bins with no prunable
                // time before any object in them is inspected.
                var existsInPrunableRange = timeRangesToPrune.Items.Any(tr => tr.From <= binTimeRange.To && tr.To >= binTimeRange.From);
                if (existsInPrunableRange)
                {
                    var timeBinObjects = timeFrameBin.Value;
                    var objects = timeBinObjects
                        .Where(v => v.Key.DeviceId == deviceId)
                        .Where(v => timeRangesToPrune.Contains(v.Value.StartTimeUtc))
                        .ToList();

                    // Entries are collected into a list first, so nothing is removed while the
                    // same query is still enumerating the bin.
                    objects.ForEach(v => timeBinObjects.TryRemove(v.Key, out _));

                    if (deviceObjectCounts.ContainsKey(deviceId))
                    {
                        // The count drops by the number removed from this bin; a device without a
                        // counter entry stays without one.
                        deviceObjectCounts[deviceId] -= objects.Count();
                    }
                }
            }
        }

        private int CalculateTimeBin(DateTime objectStartTime)
        {
            // Integer division gives the number of whole bins since tick zero, and Kind plays no
            // part because only Ticks are used. Example: 20 minutes after DateTime.MinValue is
            // 12,000,000,000 ticks, which divided by 9,000,000,000 gives bin 1.
            return (int)(objectStartTime.Ticks / timeBinSize.Ticks);
        }

        private TimeRange GetBinTimeRange(int value)
        {
            var from = new DateTime(value * timeBinSize.Ticks, DateTimeKind.Utc);
            // The end is one tick before the next bin starts, so bin ranges are inclusive and
            // never overlap. Example: bin 1 covers 00:15:00 through 00:29:59.9999999 after
            // DateTime.MinValue.
            return new TimeRange(from, from + timeBinSize - TimeSpan.FromTicks(1));
        }

        private VideoObject MergeVideoObjects(VideoObject v1, VideoObject v2)
        {
            //track


            ObjectTrackingInfo trackInfo;
            // When both objects have tracking, the habitat becomes the smallest rectangle covering
            // both, travel distances are added, and the bounding-box sequences are combined with
            // their + operator. Otherwise v1's tracking is kept if present, else v2's, which may
            // be null.
            if (v1.ObjectTrackingInfo != null && v2.ObjectTrackingInfo != null)
            {
                var rect = new Rectangle(Math.Min(v1.ObjectTrackingInfo.Habitat.Left, v2.ObjectTrackingInfo.Habitat.Left),
                                                  Math.Min(v1.ObjectTrackingInfo.Habitat.Top, v2.ObjectTrackingInfo.Habitat.Top),
                                                  Math.Max(v1.ObjectTrackingInfo.Habitat.Right, v2.ObjectTrackingInfo.Habitat.Right),
                                                  Math.Max(v1.ObjectTrackingInfo.Habitat.Bottom, v2.ObjectTrackingInfo.Habitat.Bottom));
                var td = v1.ObjectTrackingInfo.TravelDistance + v2.ObjectTrackingInfo.TravelDistance;
                var bbs = v1.ObjectTrackingInfo.BoundingBoxSequence + v2.ObjectTrackingInfo.BoundingBoxSequence;

                trackInfo = new ObjectTrackingInfo(rect, td, bbs);
            }
            else if (v1.ObjectTrackingInfo != null)
            {
                trackInfo = v1.ObjectTrackingInfo;
            }
            else
            {
                trackInfo = v2.ObjectTrackingInfo;
            }


            // object class

            var type = v1.Duration > v2.Duration ? v1.ObjectClassType : v2.ObjectClassType;


            // color descriptor

            var colorDescriptors = v1.Duration > v2.Duration ? v1.ColorDescriptors : v2.ColorDescriptors;


            // abs movement

            var absMovement = v1.Duration > v2.Duration ? v1.AbsoluteMovement : v2.AbsoluteMovement;

            // license plate

            LicensePlateInfo licensePlate;
            if (v1.ObjectTrackingInfo != null && v2.ObjectTrackingInfo != null)
            {
                licensePlate = v1.EndTimeUtc > v2.EndTimeUtc ? v1.LicensePlateInfo : v2.LicensePlateInfo;
            }
            else if (v1.ObjectTrackingInfo != null)
            {
                licensePlate = v1.LicensePlateInfo;
            }
            else
            {
                licensePlate = v2.LicensePlateInfo;
            }

            // Children:
            var mergedChildren = MergedChildren(v1, v2);

            // The merged object keeps v1's id and, when set, v1's parent. It starts at the earlier
            // start, ends at the later end and uses the earlier highlight time, each with v1's
            // DateTimeKind. Class type, color descriptors and absolute movement, chosen above,
            // come from the object with the longer Duration, with v2 winning a tie.
            return new VideoObject(
                v1.Id,
                v1.ParentId ?? v2.ParentId,
                mergedChildren,
                new DateTime(Math.Min(v1.StartTimeUtc.Ticks, v2.StartTimeUtc.Ticks), v1.StartTimeUtc.Kind),
                new DateTime(Math.Max(v1.EndTimeUtc.Ticks, v2.EndTimeUtc.Ticks), v1.EndTimeUtc.Kind),
                new DateTime(Math.Min(v1.HighlightTimeUtc.Ticks, v2.HighlightTimeUtc.Ticks), v1.HighlightTimeUtc.Kind),
                type,
                trackInfo,
                colorDescriptors,
                absMovement,
                licensePlate);
        }

        private List<VideoObject> MergedChildren(VideoObject v1, VideoObject v2)
        {
            // Starts from a copy of v1's children, so v1 itself is not changed.
            var result = v1.Children.ToList();
            foreach (var childV2 in v2.Children)
            {
                // Children are matched by id. A match is merged recursively through
                // MergeVideoObjects and the merged child moves to the end of the list, while an
                // unmatched v2 child is appended.
                var childV1 = result.Find(v => v.Id.Equals(childV2.Id));
                if (childV1 != null)
                {
                    // found a matching child
                    var mergedChild = MergeVideoObjects(childV1, childV2);
                    result.Remove(childV1);
                    result.Add(mergedChild);
                }
                else
                {
                    result.Add(childV2);
                }
            }

            return result;
        }
    }
}
