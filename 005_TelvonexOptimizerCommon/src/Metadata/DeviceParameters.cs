/*
 * Pairs a device identity with the time ranges to read for it. It serialises through DataContract
 * and JSON, and its value equality lets SearchParameters drop duplicate entries. Equality keys on
 * the attached Item's FQID when there is one and on DeviceId otherwise.
 */
using Telvonex.OptimizerCommon.Util.Data;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.Serialization;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata
{
    [DataContract]
    [Localizable(false)]
    public class DeviceParameters
    {
        /// <summary>
        /// This constructor is used when deserialising, so Device stays null and equality falls
        /// back to DeviceId.
        /// </summary>
        [JsonConstructor]
        public DeviceParameters(DeviceId deviceId, TimeRangeCollection timeRanges)
        {
            DeviceId = deviceId;
            TimeRanges = timeRanges;
        }

        public DeviceParameters(Item device, TimeRange timeRange)
        {
            Device = device;
            DeviceId = new DeviceId(device);
            // A single range is wrapped into a one-item collection.
            TimeRanges = new TimeRangeCollection(timeRange.From, timeRange.To);
        }

        public DeviceParameters(Item device, TimeRangeCollection timeRanges)
        {
            Device = device;
            DeviceId = new DeviceId(device);
            TimeRanges = timeRanges;
        }

        [DataMember(Name = "Id")]
        public DeviceId DeviceId { get; }
        [DataMember(Name = "Range")]
        public TimeRangeCollection TimeRanges { get; }
        public Item Device { get; }

        public override bool Equals(object obj)
        {
            var parameters = obj as DeviceParameters;
            return parameters != null &&
                   Equals(IdentityKey, parameters.IdentityKey) &&
                   TimeRanges.Equals(parameters.TimeRanges);
        }

        public override int GetHashCode() => unchecked((1495858004 * -1521134295 + (IdentityKey?.GetHashCode() ?? 0)) * -1521134295 + TimeRanges.GetHashCode());

        /// <summary>
        /// Two instances built from Items compare by FQID. Deserialised ones compare by DeviceId.
        /// </summary>
        private object IdentityKey => Device != null ? (object)Device.FQID : DeviceId;
    }
}
