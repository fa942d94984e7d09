/*
 * Cache entry pairing one value with the UTC time it was recorded; Val and Time are the member
 * names used in the serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.DeviceData.Private
{
    [DataContract]
    class DeviceData<T> : IDeviceData<T>
    {
        public DeviceData(T value, DateTime timestampUtc)
        {
            TimestampUtc = timestampUtc;
            Value = value;
        }

        [DataMember(Name = "Val")]
        public T Value { get; private set; }

        [DataMember(Name = "Time")]
        public DateTime TimestampUtc { get; private set; }
    }
}
