/*
 * XML mapping for one name and value attribute pair, with a shortened text form for display.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Extensions
{
    [Localizable(false)]
    public class Property
    {
        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute("value")]
        public string Value { get; set; }

        public override string ToString()
        {
            // Output is capped near 72 characters of value. A 100-character value shows its first
            // 69 characters followed by "...".
            if (Value.Length > maxTextDisplayLength)
            {
                return $"{Name}={Value.Substring(0,maxTextDisplayLength-3)}...";
            }
            else
            {
                return $"{Name}={Value}";
            }
        }

        readonly int maxTextDisplayLength = 72;
    }
}
