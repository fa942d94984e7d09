/*
 * Collects one DeviceReport per device for a search, keyed by device id in a concurrent
 * dictionary. ToString renders the whole result as one summary line.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Telvonex.OptimizerCommon.Util;
using Telvonex.OptimizerCommon.Util.Data;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    public class SearchReport
    {
        public ConcurrentDictionary<DeviceId, DeviceReport> DeviceReports { get; } =
            new ConcurrentDictionary<DeviceId, DeviceReport>();

        public SearchReport()
        {
        }

        public SearchReport(IEnumerable<Item> devices)
        {
            foreach (var device in devices)
            {
                // Seeds an empty report named after each device; a repeated device id overwrites
                // the earlier entry.
                DeviceReports[new DeviceId(device)] = new DeviceReport(device.Name);
            }
        }

        [System.ComponentModel.Localizable(false)]
        public override string ToString()
        {
            var collection = new List<string>();
            foreach (var deviceReport in DeviceReports)
            {
                // Falls back to the device id when the report has no name.
                var name = string.IsNullOrEmpty(deviceReport.Value.DeviceName)
                    ? deviceReport.Key.Id
                    : deviceReport.Value.DeviceName;
                // Yields text such as "Cam [ranges] - Objects: 5 (Analytics data: Yes, but with 2
                // gap(s): 0.01:30:00)". The gap part appears only when the data ranges have gaps,
                // and its duration prints as days.hours:minutes:seconds.
                collection.Add($"{name} [{deviceReport.Value.SearchedRanges}] - " +
                               $"Objects: {deviceReport.Value.ObjectCount} " +
                               "(Analytics data: " +
                               (!deviceReport.Value.DataRanges.IsEmpty ? "Yes" : "No") +
                               (!deviceReport.Value.DataRanges.Gaps.IsEmpty
                                   ? $", but with {deviceReport.Value.DataRanges.Gaps.Items.Count} gap(s): " +
                                     $"{deviceReport.Value.DataRanges.Gaps.Duration:d\\.hh\\:mm\\:ss}"
                                   : string.Empty) +
                               ")");
            }
            // The total is summed over all reports and placed before the per-device parts, which
            // are joined with " | ".
            return $"Total objects: {DeviceReports.Values.Sum(d => d.ObjectCount)} | " + string.Join(" | ", collection);
        }
    }
}
