/*
 * Models a simple ONVIF event message whose source, key and data sections each hold name-value
 * items, and renders them as readable text. SimpleEvent.ToString strips namespace prefixes from
 * the topic, then appends the items of the three lists in that order, each followed by a
 * semicolon. Topic is not read from XML, so code must set it before ToString is called, as the
 * regex needs a non-null input.
 */
namespace Telvonex.OptimizerCommon.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Message", Namespace = "http://www.onvif.org/ver10/schema")]
    public class SimpleEvent
    {
        [XmlElement("Source")]
        public SimpleItemList Source { get; set; }

        [XmlElement("Key")]
        public SimpleItemList Key { get; set; }

        [XmlElement("Data")]
        public SimpleItemList Data { get; set; }

        [XmlIgnore]
        public string Topic { get; set; }

        /// <summary>
        /// Device time comes from the UtcTime attribute, while the VMS time below is left for code
        /// to set.
        /// </summary>
        [XmlAttribute("UtcTime")]
        public DateTime DeviceUtcTime { get; set; }

        [XmlIgnore]
        public DateTime VmsUtcTime { get; set; }

        [XmlAttribute("PropertyOperation")]
        public string PropertyOperation { get; set; }

        public override string ToString()
        {
            // Drops every run ending in a colon within each topic segment: a:Rule/b:Motion becomes
            // Rule/Motion, followed by a line break.
            var ret = System.Text.RegularExpressions.Regex.Replace(Topic, "[^/:]+:", string.Empty) + Environment.NewLine;

            // A missing section is skipped; a present one is expected to have its item list
            // filled.
            if (Source != null)
            {
                foreach (var item in Source.Items)
                {
                    ret += item + "; ";
                }
            }

            if (Key != null)
            {
                foreach (var item in Key.Items)
                {
                    ret += item + "; ";
                }
            }

            if (Data != null)
            {
                foreach (var item in Data.Items)
                {
                    ret += item + "; ";
                }
            }

            return ret;
        }
    }

    public class SimpleItem
    {
        private readonly int maxTextDisplayLength = 72;

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }

        public override string ToString()
        {
            // Same truncation as Property: over 72 characters keeps 69 and adds three dots.
            if (this.Value.Length > this.maxTextDisplayLength)
            {
                return this.Name + "=" + this.Value.Substring(0, this.maxTextDisplayLength - 3) + "...";
            }
            else
            {
                return this.Name + "=" + this.Value;
            }
        }
    }

    [Localizable(false)]
    public class SimpleItemList
    {
        /// <summary>
        /// Items come from repeated SimpleItem elements with no wrapper element.
        /// </summary>
        [XmlElement("SimpleItem", typeof(SimpleItem))]
        public List<SimpleItem> Items { get; set; }
    }
}
