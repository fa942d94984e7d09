/*
 * Turns one metadata XML string into typed callbacks. It deserialises a MetadataStream through
 * MetadataXmlReader, handing the reader a flag set of the data kinds that have subscribers. It
 * then raises events synchronously in this order: simple events, then, for each VideoAnalytics
 * block, its extension object descriptions followed by its frame objects and each frame's first
 * object tree. The reader's tally becomes the return value. XmlException and
 * InvalidOperationException are recorded in that tally instead of escaping, while any other
 * exception is rethrown.
 */
using Telvonex.OptimizerCommon.Metadata;
using Telvonex.OptimizerCommon.Metadata.Analytics;
using Telvonex.OptimizerCommon.Metadata.Analytics.Consolidated;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    class MetadataParser
    {
        public event EventHandler<SimpleEventDataEventArgs> OnSimpleEvent;
        public event EventHandler<VideoFrameObjectEventArgs> OnVideoFrameObject;
        public event EventHandler<VideoObjectTreeEventArgs> OnVideoObjectTree;
        public event EventHandler<TracksEventArgs> OnConsolidatedMetadataTracks;

        /// <summary>
        /// One serializer is built per parser and reused, because constructing an XmlSerializer is
        /// costly.
        /// </summary>
        readonly XmlSerializer onvifMetadataStreamSerializer = new XmlSerializer(typeof(MetadataStream));

        [Localizable(false)]
        public MetadataContent Parse(string metadata, DateTime vmsUtcTime, Item device, object cookie)
        {
            // This is created up front so the catch block has a tally to count into even when
            // reading fails before the reader's own tally is taken.
            MetadataContent metadataContent = new MetadataContent();
            try
            {
                MetadataStream metadataStream;

                using (var reader = new MetadataXmlReader(new StringReader(metadata), GetXmlDataTypes()))
                {
                    metadataStream = (MetadataStream)onvifMetadataStreamSerializer.Deserialize(reader);
                    if (metadataStream == null)
                    {
                        // A null result is turned into an XmlException so the catch records it
                        // like any other parse failure.
                        throw new XmlException($"Metadata stream element not found");
                    }
                    // The empty tally is replaced with the one the reader filled while reading.
                    metadataContent = reader.MetadataContent;
                }

                // Prepare events (there could be more then one)
                var simpleEvents = metadataStream.Events
                    .SelectMany(e => e.NotificationMessages)
                    .Select(m =>
                    {
                        // Notification messages without a SimpleEvent yield null here, and the
                        // loop below skips them.
                        var message = m.Message?.SimpleEvent;
                        if (message != null)
                        {
                            // Topic is XmlIgnore'd on SimpleEvent, so it is copied from the
                            // notification, with null becoming empty.
                            message.Topic = m.Topic ?? string.Empty;
                            message.VmsUtcTime = vmsUtcTime; // Event is reported with the timestamp of when the CC received the data
                        }
                        return message;
                    });

                // Select is lazy, so each message is stamped only as this loop reaches it.
                foreach (var e in simpleEvents)
                {
                    if (e != null)
                    {
                        OnSimpleEvent?.Invoke(this, new SimpleEventDataEventArgs(e, device, cookie));
                    }
                }

                foreach (VideoAnalytics videoAnalytics in metadataStream.VideoAnalytics)
                {
                    // Retrieve new TelvonexStandardMetadata schema
                    if (videoAnalytics.Extensions != null)
                    {
                        foreach (var extension in videoAnalytics.Extensions)
                        {
                            if (extension.AnalyticsObjectDescription != null)
                            {
                                AnalyticsObjectDescription consolidatedTrackfile = extension.AnalyticsObjectDescription;
                                OnConsolidatedMetadataTracks?.Invoke(this, new TracksEventArgs(consolidatedTrackfile, device, cookie));
                            }
                        }
                    }

                    // Retrieve original frames
                    if (videoAnalytics.Frames != null)
                    {
                        foreach (Frame frame in videoAnalytics.Frames)
                        {
                            IEnumerable<FrameObject> frameObjects = GetFrameObjects(frame, vmsUtcTime);
                            foreach (var frameObject in frameObjects)
                            {
                                OnVideoFrameObject?.Invoke(this, new VideoFrameObjectEventArgs(frameObject, device, frame.Source, cookie));
                            }

                            // Only the first object tree is reported. An empty list gives null and
                            // raises no event.
                            ObjectTree objectTree = frame.ObjectTreeList.FirstOrDefault();
                            if (objectTree != null)
                            {
                                OnVideoObjectTree?.Invoke(this, new VideoObjectTreeEventArgs(objectTree, device, frame.Source, cookie));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // XmlSerializer reports bad input as InvalidOperationException, and XmlReader
                // reports it as XmlException. Recording them here keeps one bad packet from ending
                // a read.
                if (ex is XmlException || ex is InvalidOperationException)
                {
                    metadataContent.ErrorCount++;
                    // The snippet holds at most 100 characters. For example, a 40-character packet
                    // is quoted whole but still followed by "...".
                    string snippet = metadata.Substring(0, Math.Min(100, metadata.Length));
                    metadataContent.LastError = $"{ex.Message} (data: \"{snippet}...\")";
                }
                else
                {
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }

            return metadataContent;
        }

        /// <summary>
        /// The result is a flag set. For example, with only OnSimpleEvent and OnVideoObjectTree
        /// subscribed it is Events | AnalyticsFrame.
        /// </summary>
        private MetadataXmlDataType GetXmlDataTypes()
        {
            MetadataXmlDataType result = MetadataXmlDataType.None;

            if (OnSimpleEvent != null)
            {
                result |= MetadataXmlDataType.Events;
            }
            // Frames feed both frame-object and object-tree events, so either subscriber needs
            // them.
            if (OnVideoFrameObject != null || OnVideoObjectTree != null)
            {
                result |= MetadataXmlDataType.AnalyticsFrame;
            }
            if (OnConsolidatedMetadataTracks != null)
            {
                result |= MetadataXmlDataType.AnalyticsExtension;
            }

            return result;
        }

        /// <summary>
        /// Will enrich the frame objects with the timing and transformation data given in the same frame
        /// </summary>
        private IEnumerable<FrameObject> GetFrameObjects(Frame frame, DateTime vmsTimestamp)
        {
            // The deserialised objects are changed in place and the same instances are returned,
            // each carrying its frame's device time, VMS time and transformation.
            var frameObjects = new List<FrameObject>();
            foreach (var frameObject in frame.ObjectList)
            {
                frameObject.VmsUtcTime = vmsTimestamp;
                frameObject.DeviceUtcTime = frame.UtcTime;
                frameObject.Transformation = frame.Transformation;
                frameObjects.Add(frameObject);
            }
            return frameObjects;
        }
    }
}
