/*
 * Identifies a tracked object by device, optional source and object number. Its value equality and
 * matching hash let it key dictionaries such as FrameCache and identify VideoObject instances.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Persistence.Json;
using Telvonex.OptimizerCommon.Util.Data;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [System.ComponentModel.Localizable(false)]
    public class SourceObjectId
    {
        [JsonConstructor]
        public SourceObjectId(DeviceId deviceId, int objectId, string source = null)
        {
            DeviceId = deviceId;
            ObjectId = objectId;
            Source = source;
        }

        [DataMember(Name = "Device")]
        public DeviceId DeviceId { get; }

        [DataMember(Name = "Source")]
        public string Source { get; }

        [DataMember(Name = "Object")]
        public int ObjectId { get; }

        public override bool Equals(object obj)
        {
            if (obj is SourceObjectId id)
            {
                // All three parts must match. Source is compared as a string, so null and empty
                // count as different sources.
                return EqualityComparer<DeviceId>.Default.Equals(DeviceId, id.DeviceId) && Source == id.Source && ObjectId == id.ObjectId;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal ids always hash alike.
            var hashCode = -2105534734;
            hashCode = hashCode * -1521134295 + EqualityComparer<DeviceId>.Default.GetHashCode(DeviceId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Source);
            hashCode = hashCode * -1521134295 + ObjectId.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // The source segment is left out when null or empty, giving "device:42" rather than
            // "device:source:42".
            return string.IsNullOrEmpty(Source) ? $"{DeviceId}:{ObjectId}" : $"{DeviceId}:{Source}:{ObjectId}";
        }
    }
}
