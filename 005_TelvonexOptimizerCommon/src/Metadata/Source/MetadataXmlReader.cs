/*
 * Wraps an XML text reader so that reading counts the known metadata element types and skips whole
 * subtrees of types the caller did not request. Counts go into this reader's own MetadataContent,
 * skipped elements included. A consumer reading through it sees only requested content, while the
 * totals still cover all of it.
 */
using Telvonex.OptimizerCommon.Metadata.Analytics;
using Telvonex.OptimizerCommon.Metadata.Events;
using Telvonex.OptimizerCommon.Metadata.Ptz;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    internal class MetadataXmlReader : XmlTextReader
    {
        public MetadataXmlReader(TextReader input, MetadataXmlDataType types) : base(input)
        {
            this.types = types;
            MetadataContent = new MetadataContent();
        }

        public MetadataContent MetadataContent { get; }

        public override bool Read()
        {
            // Checks the node from the previous Read, so a packet is counted when the reader moves
            // past a MetadataStream element.
            if (NodeType == XmlNodeType.Element && LocalName == MetadataStreamAttribute.ElementName && NamespaceURI == MetadataStreamAttribute.Namespace)
            {
                MetadataContent.PacketCount++;
            }

            // Every path in the body returns, so the loop runs at most once.
            while (base.Read())
            {
                if (NodeType == XmlNodeType.Element)
                {
                    MetadataXmlDataType dataType = GetKnownDataTypeOfCurrentElement();
                    if (dataType != MetadataXmlDataType.Unknown)
                    {
                        RegisterKnownDataType(dataType);
                        // Flag test: with Events and Ptz requested, a Frame element is counted and
                        // then skipped.
                        if (!types.HasFlag(dataType))
                        {
                            // Skip ends with this Read, which checks and counts the next node.
                            Skip();
                            return !EOF;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        void RegisterKnownDataType(MetadataXmlDataType knownDataType)
        {
            switch (knownDataType)
            {
                case MetadataXmlDataType.Events:
                    MetadataContent.EventCount++;
                    break;

                case MetadataXmlDataType.AnalyticsFrame:
                    MetadataContent.AnalyticsFrameCount++;
                    break;

                case MetadataXmlDataType.AnalyticsExtension:
                    MetadataContent.AnalyticsExtensionCount++;
                    break;

                case MetadataXmlDataType.Ptz:
                    MetadataContent.PtzStreamCount++;
                    break;

                // A combined value is not counted, and neither is any unlisted type.
                case MetadataXmlDataType.Events | MetadataXmlDataType.Ptz:
                case MetadataXmlDataType.Unknown:
                default:
                    break;
            }
        }

        MetadataXmlDataType GetKnownDataTypeOfCurrentElement()
        {
            // Matches by local name and namespace. With no match, FirstOrDefault yields a default
            // pair, so the result is the enum's zero value.
            KeyValuePair<XmlRootAttribute, MetadataXmlDataType> attribute = KnownElementAttributes
                .FirstOrDefault(t =>
                    LocalName == t.Key.ElementName && NamespaceURI == t.Key.Namespace);

            return attribute.Value;
        }

        readonly MetadataXmlDataType types;
        /// <summary>
        /// Element names and namespaces come from the mapping classes' XmlRoot attributes, so each
        /// is defined in one place.
        /// </summary>
        static readonly XmlRootAttribute MetadataStreamAttribute =
            (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(MetadataStream), typeof(XmlRootAttribute));

        /// <summary>
        /// Read once per process by reflection. Each entry pairs an element's root attribute with
        /// the type it counts as.
        /// </summary>
        static readonly Dictionary<XmlRootAttribute, MetadataXmlDataType> KnownElementAttributes =
            new Dictionary<XmlRootAttribute, MetadataXmlDataType>
            {
                {
                    (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(Event), typeof(XmlRootAttribute)),
                    MetadataXmlDataType.Events
                },
                {
                    (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(PTZStream), typeof(XmlRootAttribute)),
                    MetadataXmlDataType.Ptz
                },
                {
                    (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(Frame), typeof(XmlRootAttribute)),
                    MetadataXmlDataType.AnalyticsFrame
                },
                {
                    (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(VideoAnalyticsStreamExtension), typeof(XmlRootAttribute)),
                    MetadataXmlDataType.AnalyticsExtension
                }
            };
    }
}
