/*
 * Pairs the source of a recording with its properties; both are set once, by the constructor or by
 * the data contract serializer.
 */
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.Recording
{
    [DataContract]
    public class RecordingInfo
    {
        public RecordingInfo(SourceId sourceId, PropertyCollection properties)
        {
            SourceId = sourceId;
            Properties = properties;
        }

        [DataMember]
        public SourceId SourceId { get; private set; }

        [DataMember]
        public PropertyCollection Properties { get; private set; }
    }
}
