/*
 * Tallies what parsing metadata packets found, and the + operator merges one tally into another.
 */
using System;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public class MetadataContent
    {
        public int PacketCount { get; set; }
        public int ErrorCount { get; set; }
        public int EventCount { get; set; }
        public int PtzStreamCount { get; set; }
        public int AnalyticsFrameCount { get; set; }
        public int AnalyticsExtensionCount { get; set; }
        public string LastError { get; set; }

        /// <summary>
        /// The operator mutates and returns the left operand instead of creating a new object. So a
        /// += b accumulates into a, and every other reference to a sees the change.
        /// </summary>
        public static MetadataContent operator +(MetadataContent a, MetadataContent b)
        {
            a.PacketCount += b.PacketCount;
            a.ErrorCount += b.ErrorCount;
            a.EventCount += b.EventCount;
            a.PtzStreamCount += b.PtzStreamCount;
            a.AnalyticsFrameCount += b.AnalyticsFrameCount;
            a.AnalyticsExtensionCount += b.AnalyticsExtensionCount;
            // The merge keeps the latest non-empty message, so an empty one from b leaves a's
            // earlier error in place.
            if (!String.IsNullOrEmpty(b.LastError))
            {
                a.LastError = b.LastError;
            }

            return a;
        }
    }
}
