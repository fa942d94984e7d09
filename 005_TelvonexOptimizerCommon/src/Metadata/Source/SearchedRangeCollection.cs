/*
 * Maps each device id to the time ranges searched for it. The protected constructor lets binary
 * deserialization rebuild the dictionary.
 */
using Telvonex.OptimizerCommon.Util.Data;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    [Serializable]
    public class SearchedRangeCollection : Dictionary<DeviceId, TimeRangeCollection>
    {
        public SearchedRangeCollection()
        {
        }

        /// <summary>
        /// Copies the entries of an existing dictionary.
        /// </summary>
        public SearchedRangeCollection(IDictionary<DeviceId, TimeRangeCollection> dictionary)
            : base(dictionary)
        {
        }

        protected SearchedRangeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
