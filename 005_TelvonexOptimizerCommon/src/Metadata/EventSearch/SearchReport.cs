/*
 * Collects one DeviceReport per DeviceId and renders them as a single line: the sum of all match
 * counts, then each device's report joined by " | ".
 */
using Telvonex.OptimizerCommon.Util.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.EventSearch
{
    [Localizable(false)]
    public class SearchReport
    {
        public Dictionary<DeviceId, DeviceReport> DeviceReports { get; } = new Dictionary<DeviceId, DeviceReport>();

        public SearchReport()
        {
        }

        /// <summary>
        /// Seeds one report per device, named after the device; a repeated DeviceId overwrites the
        /// earlier entry.
        /// </summary>
        public SearchReport(IEnumerable<Item> devices)
        {
            foreach (Item device in devices)
            {
                DeviceReports[new DeviceId(device)] = new DeviceReport(device.Name);
            }
        }

        public override string ToString()
        {
            // Example: two devices with 3 and 2 matches give "Total matches: 5. " followed by
            // their two reports.
            return $"Total matches: {DeviceReports.Values.Sum(d => d.MatchCount)}. " +
                $"{string.Join(" | ", DeviceReports.Values.Select(d => d.ToString()))}";
        }
    }
}
