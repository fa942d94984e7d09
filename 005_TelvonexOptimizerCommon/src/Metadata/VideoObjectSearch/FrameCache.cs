/*
 * Concurrent map from a source object identity to the frame objects collected for it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Telvonex.OptimizerCommon.Metadata.Analytics;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    internal class FrameCache : ConcurrentDictionary<SourceObjectId, List<FrameObject>>
    {
    }
}
