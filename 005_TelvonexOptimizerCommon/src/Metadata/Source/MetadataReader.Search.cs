/*
 * Runs the search part of a metadata reader. One read task starts per device and they run
 * concurrently, while progress is tracked as the slowest device's share of its requested time.
 * Shared state is reset by InitSearchParameters before any task starts. The tasks then update the
 * progress maps through ReportMetadata and UpdateDeviceProgress. When all tasks finish, the
 * searched ranges are collected and returned.
 */
using Telvonex.OptimizerCommon.Util.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public abstract partial class MetadataReader : IMetadataReader
    {
        public event EventHandler<MetadataEventArgs> OnMetadata;

        public event EventHandler<MetadataProgressEventArgs> OnProgress;

        public virtual async Task<SearchedRangeCollection> StartAsync(SearchParameters searchParameters,
                                                                      CancellationToken ct = default)
        {
            // Reports 0 first and 1 last, so listeners always see the bounds even if no packets
            // arrive.
            OnProgress?.Invoke(this, new MetadataProgressEventArgs(0));

            // Must run before the tasks start, because the tasks read and write this state.
            InitSearchParameters(searchParameters);

            Dictionary<DeviceParameters, Task<TimeRangeCollection>> taskMap =
                new Dictionary<DeviceParameters, Task<TimeRangeCollection>>();

            foreach (DeviceParameters deviceParams in searchParameters.DeviceParameters)
            {
                // Entries without a Device are not read and get no searched range.
                if (deviceParams.Device != null)
                {
                    taskMap.Add(deviceParams,
                        RunAndMonitorDeviceReadAsync(deviceParams, searchParameters.AscendingOrder, searchParameters.Cookie, ct));
                }
            }

            // Must use type Task here to be able to combine task result types.
            Task allTasks = Task.WhenAll(taskMap.Values);
            // If any device task throws, the exception surfaces here, and neither the final
            // progress nor SearchCompleted is raised.
            await allTasks;

            OnProgress?.Invoke(this, new MetadataProgressEventArgs(1));

            SearchedRangeCollection searchedRanges = new SearchedRangeCollection();
            foreach (KeyValuePair<DeviceParameters, Task<TimeRangeCollection>> pair in taskMap)
            {
                // The tasks are already finished, so this only fetches the results. Entries with
                // the same DeviceId overwrite each other, so the last one wins.
                searchedRanges[pair.Key.DeviceId] = await pair.Value;
            }

            // Success is reported as false whenever cancellation was requested.
            SearchCompleted?.Invoke(this, new SearchCompletedEventArgs(!ct.IsCancellationRequested, searchedRanges));
            return searchedRanges;
        }

        private void ReportMetadata(MetadataEventArgs args)
        {
            OnMetadata?.Invoke(this, args);
            // Progress is only computed for devices that requested non-empty ranges. Zero-length
            // totals are skipped to avoid dividing by zero.
            if (OnProgress != null && deviceTimeRanges.TryGetValue(args.Device, out TimeRangeCollection searchIntervalSum))
            {
                if (searchIntervalSum.Duration.Ticks != 0)
                {
                    // Covered time runs from the start up to the packet time when ascending, and
                    // from the packet time to the end when descending. With 10:00–11:00 ascending
                    // and a packet at 10:15, percent is 15/60 = 0.25.
                    TimeRangeCollection searchedInterval = isAscending
                        ? new TimeRangeCollection(searchIntervalSum.From, args.VmsUtcTime)
                        : new TimeRangeCollection(args.VmsUtcTime, searchIntervalSum.To);
                    TimeRangeCollection searchedIntervalSum = searchIntervalSum.Intersection(searchedInterval);
                    double percent = searchedIntervalSum.Duration.TotalSeconds
                                     / searchIntervalSum.Duration.TotalSeconds;
                    UpdateDeviceProgress(args.Device, percent);
                }
            }
        }

        private void UpdateDeviceProgress(Item device, double progress)
        {
            // Each device keeps its highest value, so its progress never moves backwards.
            deviceProgressValues.AddOrUpdate(device, progress, (key, oldValue) => progress > oldValue ? progress : oldValue);

            // Overall progress is the slowest device's value. Devices at 0.5 and 0.2 give 0.2,
            // clamped to 0–1 and rounded to three decimals.
            double min = deviceProgressValues.Values.Min();
            min = Math.Max(0, Math.Min(1, min));
            min = Math.Round(min, 3);

            // To avoid 1001 progress events
            if (min > lastProgressValue)
            {
                lastProgressValue = min;
                OnProgress?.Invoke(this, new MetadataProgressEventArgs(lastProgressValue));
                SearchedRangeChanged?.Invoke(this, new MetadataProgressEventArgs(lastProgressValue));
            }
        }

        private void InitSearchParameters(SearchParameters searchParameters)
        {
            isAscending = searchParameters.AscendingOrder;

            deviceTimeRanges.Clear();
            foreach (DeviceParameters deviceParams in searchParameters.DeviceParameters.Where(p => p.Device != null && !p.TimeRanges.IsEmpty))
            {
                deviceTimeRanges.TryAdd(deviceParams.Device, deviceParams.TimeRanges);
            }

            deviceProgressValues.Clear();
            // Every device starts at 0, so overall progress stays 0 until each device has
            // reported.
            foreach (DeviceParameters deviceParams in searchParameters.DeviceParameters.Where(p => p.Device != null))
            {
                deviceProgressValues.TryAdd(deviceParams.Device, 0);
            }

            // The lowest double ensures the first update always fires.
            lastProgressValue = double.MinValue;
        }

        private async Task<TimeRangeCollection> RunAndMonitorDeviceReadAsync(DeviceParameters deviceParameters, bool ascendingOrder, object cookie, CancellationToken ct)
        {
            try
            {
                return await ReadDeviceMetadataAsync(deviceParameters, ascendingOrder, cookie, ct);
            }
            finally
            {
                // Runs even on failure or cancellation, so a finished device never holds overall
                // progress below 1.
                UpdateDeviceProgress(deviceParameters.Device, 1);
            }
        }

        private bool isAscending;
        private readonly ConcurrentDictionary<Item, TimeRangeCollection> deviceTimeRanges =
            new ConcurrentDictionary<Item, TimeRangeCollection>();
        private readonly ConcurrentDictionary<Item, double> deviceProgressValues =
            new ConcurrentDictionary<Item, double>();
        private double lastProgressValue;
    }
}
