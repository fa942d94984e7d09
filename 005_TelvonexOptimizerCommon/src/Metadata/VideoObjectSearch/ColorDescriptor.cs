/*
 * Serializable holder for one color of a detected object, a SafeEnum of KnownColor stored under
 * the name Color and converted to JSON by SafeEnumConverter.
 */
using Telvonex.OptimizerCommon.Persistence.Json;
using Telvonex.OptimizerCommon.Util;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [Localizable(false)]
    public class ColorDescriptor
    {
        [JsonConstructor]
        public ColorDescriptor(SafeEnum<KnownColor> knownColor)
        {
            KnownColor = knownColor;
        }

        [DataMember(Name = "Color")]
        [JsonConverter(typeof(SafeEnumConverter<KnownColor>))]
        public SafeEnum<KnownColor> KnownColor { get; }
    }
}
