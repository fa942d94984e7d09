/*
 * A name-value pair from attributes whose text form shortens long values.
 */
namespace Telvonex.OptimizerCommon.Metadata.Extensions
{
    using System.Xml.Serialization;

    public class Property
    {
        private readonly int maxTextDisplayLength = 72;

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        public override string ToString()
        {
            // Values over 72 characters are cut to 69 plus three dots, so the value part stays 72
            // long; Value must not be null here.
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
}
