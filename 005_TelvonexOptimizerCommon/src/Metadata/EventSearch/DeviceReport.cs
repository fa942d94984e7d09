/*
 * Collects one device's search outcome: the ranges actually searched, the match and event counts,
 * and whether any analytics frames were seen.
 */
using Telvonex.OptimizerCommon.Util.Data;
using System.ComponentModel;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.EventSearch
{
    [Localizable(false)]
    public class DeviceReport
    {
        public DeviceReport(string deviceName)
        {
            DeviceName = deviceName;
            // Starts empty, so ToString works before the searcher copies in the ranges the reader
            // reports.
            SearchedRanges = new TimeRangeCollection();
        }

        public string DeviceName { get; }

        public TimeRangeCollection SearchedRanges { get; set; }
        public int MatchCount { get; set; }
        public bool FoundAnalytics { get; set; }
        public int EventCount { get; set; }

        public override string ToString()
        {
            return $"{DeviceName} [{SearchedRanges}] - " +
                   $"Matches: {MatchCount} Events: {EventCount} Analytics: {FoundAnalytics})";
        }
    }
}
