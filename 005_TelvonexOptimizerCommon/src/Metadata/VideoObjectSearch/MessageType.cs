/*
 * Names the kinds of video object search message. Each EnumMember attribute sets the value's text
 * when it is serialized as a string, and here that text matches the member name.
 */
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    internal enum MessageType
    {
        [EnumMember(Value = "Unknown")]
        Unknown,

        [EnumMember(Value = "DiscoveryQuery")]
        DiscoveryQuery,

        [EnumMember(Value = "DiscoveryResult")]
        DiscoveryResult,

        [EnumMember(Value = "DataQuery")]
        DataQuery,

        [EnumMember(Value = "DataResult")]
        DataResult,
    }
}
