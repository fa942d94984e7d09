/*
 * Base for metadata readers. Subclasses implement per-device reading and push each raw packet
 * through FireMetadataEvent, which raises OnMetadataEvent, calls ReportMetadata and then parses
 * the packet. The parser is created once per reader, and its typed events re-raise on this reader.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Util.Data;

using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public abstract partial class MetadataReader
    {
        private readonly MetadataParser metadataParser;

        public event EventHandler<MetadataProgressEventArgs> SearchedRangeChanged;
        public event EventHandler<SearchCompletedEventArgs> SearchCompleted;
        public event EventHandler<SimpleEventDataEventArgs> OnSimpleEvent;
        public event EventHandler<VideoFrameObjectEventArgs> OnVideoFrameObject;
        public event EventHandler<VideoObjectTreeEventArgs> OnVideoObjectTree;
        public event EventHandler<TracksEventArgs> OnConsolidatedMetadataTracks;
        public event EventHandler<MetadataEventArgs> OnMetadataEvent;

        public abstract SearchedRangeCollection SearchedRanges { get; }

        public MetadataReader()
        {
            metadataParser = new MetadataParser();
            // The lambdas read this reader's events at raise time, so subscribing after
            // construction still works. The sender passed on is the parser, not this reader.
            metadataParser.OnSimpleEvent += (o, e) => OnSimpleEvent?.Invoke(o, e);
            metadataParser.OnVideoFrameObject += (o, e) => OnVideoFrameObject?.Invoke(o, e);
            metadataParser.OnVideoObjectTree += (o, e) => OnVideoObjectTree?.Invoke(o, e);
            metadataParser.OnConsolidatedMetadataTracks += (o, e) => OnConsolidatedMetadataTracks?.Invoke(o, e);
        }

        /// <summary>
        /// Subclasses return the time ranges actually covered for the device.
        /// </summary>
        protected abstract Task<TimeRangeCollection> ReadDeviceMetadataAsync(DeviceParameters deviceParameters, bool ascendingOrder, object cookie, CancellationToken ct);

        protected void FireMetadataEvent(MetadataEventArgs e)
        {
            // Raw subscribers see the packet before the parsed events it produces. Parse errors
            // other than XML and serializer ones propagate to the subclass's read loop.
            OnMetadataEvent?.Invoke(this, e);
            ReportMetadata(e);

            // Hook to metadata parser to extract searchable data
            metadataParser.Parse(e.Data, e.VmsUtcTime, e.Device, e.Cookie);
        }
    }
}
