using System;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    /// <summary>
    /// Kinds of data found in a metadata packet.
    /// </summary>
    [Flags]
    public enum MetadataXmlDataType
    {
        None = 0,
        Unknown = 0,
        Events = 1,
        AnalyticsFrame = 2,
        AnalyticsExtension = 4,
        Ptz = 8
    }
}
