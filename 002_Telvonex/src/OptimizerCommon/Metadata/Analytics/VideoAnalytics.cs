/*
 * Wraps a single Frame in a serializable object.
 */
using Telvonex.OptimizerCommon.Metadata.Analytics.RadarExtensions;

namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    public class VideoAnalytics
    {
        public Frame Frame { get; set; }
    }
}
