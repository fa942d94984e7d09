using Telvonex.OptimizerCommon.Metadata.Events;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata
{
    [XmlRoot(ElementName = "Message", Namespace = OnvifNamespaces.Tt)]
    [Localizable(false)]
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

        //Represents the UTC time on the device (if the device has the time synchronized properly via NTP)
        [XmlAttribute("UtcTime")]
        public DateTime DeviceUtcTime { get; set; }

        // Represents the UTC time on the VMS (XProtect Server) when receiving the meta data event
        [XmlIgnore]
        public DateTime VmsUtcTime { get; set; }

        [XmlAttribute("PropertyOperation")]
        public string PropertyOperation { get; set; }

        public override string ToString()
        {
            var result = Regex.Replace(Topic, @"[^/:]+:", string.Empty) + Environment.NewLine; // Remove qualifier prefix for all topics
            if (Source != null)
            {
                foreach (SimpleItem item in Source.Items)
                {
                    result += $"{item}; ";
                }
            }

            if (Key != null)
            {
                foreach (SimpleItem item in Key.Items)
                {
                    result += $"{item}; ";
                }
            }

            if (Data != null)
            {
                foreach (SimpleItem item in Data.Items)
                {
                    result += $"{item}; ";
                }
            }

            return result;
        }
    }

    [Localizable(false)]
    public class SimpleItemList
    {
        [XmlElement("SimpleItem", typeof(SimpleItem))]
        public List<SimpleItem> Items { get; set; }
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
            // if the text is over our configured maximum it's trimmed and instead of dots we add "..." to indicate it's a trimmed text
            if(Value.Length > maxTextDisplayLength)
            {
                return Name + "=" + Value.Substring(0, maxTextDisplayLength - 3) + "...";
            }

            return Name + "=" + Value;
        }
    }
}
