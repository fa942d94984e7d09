/*
 * Holds one device's search results: its name, searched and data time ranges, object count,
 * detected attribute flags and a consolidated-metadata flag. Both DataContract and Newtonsoft JSON
 * serialize it under short member names. Reports for the same device are merged with the +
 * operator, which combines every field.
 */
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Persistence.Json;
using Telvonex.OptimizerCommon.Util.Data;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [System.ComponentModel.Localizable(false)]
    public class DeviceReport
    {
        [JsonConstructorAttribute]
        public DeviceReport(string deviceName = null)
        {
            // Both range collections start empty rather than null, so + can combine a freshly
            // built report at once.
            DeviceName = deviceName;
            SearchedRanges = new TimeRangeCollection();
            DataRanges = new TimeRangeCollection();
        }

        [DataMember(Name = "Device")]
        public string DeviceName { get; }

        [DataMember(Name = "SearchedRange")]
        public TimeRangeCollection SearchedRanges { get; set; }

        [DataMember(Name = "DataRanges")]
        public TimeRangeCollection DataRanges { get; set; }

        [DataMember(Name = "ObjectCount")]
        public long ObjectCount { get; set; }

        [DataMember(Name = "ObjectAttributes")]
        [JsonConverter(typeof(SafeEnumConverter<ObjectAttribute>))]
        public Util.SafeEnum<ObjectAttribute> DetectedObjectAttributes { get; set; }

        [DataMember(Name = "HasConsolidatedMetadata")]
        public bool HasConsolidatedMetadata { get; set; }

        public static DeviceReport operator +(DeviceReport a, DeviceReport b)
        {
            // The right-hand name is kept unless it is null or empty. Counts add, flags are OR-ed,
            // and ranges combine through TimeRangeCollection's own + operator.
            return new DeviceReport(!string.IsNullOrEmpty(b.DeviceName) ? b.DeviceName : a.DeviceName)
            {
                SearchedRanges = a.SearchedRanges + b.SearchedRanges,
                ObjectCount = a.ObjectCount + b.ObjectCount,
                DetectedObjectAttributes = a.DetectedObjectAttributes | b.DetectedObjectAttributes,
                DataRanges = a.DataRanges + b.DataRanges,
                HasConsolidatedMetadata = a.HasConsolidatedMetadata | b.HasConsolidatedMetadata
            };
        }
    }
}
