using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.DeviceData.Private
{
    // Not thread safe
    [DataContract]
    class DeviceDataCache<T>
    {
        public DeviceDataCache()
        {
            DeviceMap = new ConcurrentDictionary<Guid, DeviceData<T>>();
        }

        /// <summary>
        /// Maps device ID (Guid) to cache entry containing the value and timestamp
        /// </summary>
        [DataMember]
        public ConcurrentDictionary<Guid, DeviceData<T>> DeviceMap { get; private set; }
    }
}
