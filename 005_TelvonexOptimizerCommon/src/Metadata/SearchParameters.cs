/*
 * Bundles per-device ranges, sort direction and a caller cookie for one search, and gives it value
 * equality.
 */
using Telvonex.OptimizerCommon.Util.Data;

using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata
{
    public class SearchParameters
    {
        public SearchParameters(List<DeviceParameters> deviceParameters, bool ascendingOrder, object cookie = null)
        {
            // Distinct uses DeviceParameters.Equals and keeps first appearances in order. The same
            // device with equal ranges collapses to one entry, while the same device with
            // different ranges stays twice.
            DeviceParameters = deviceParameters.Distinct().ToList();
            AscendingOrder = ascendingOrder;
            Cookie = cookie;
        }

        /// <summary>
        /// Every device gets the same single range.
        /// </summary>
        public SearchParameters(List<Item> deviceList, TimeRange timeRange, bool ascendingOrder, object cookie = null) : this(deviceList.Select(d => new DeviceParameters(d, timeRange)).ToList(), ascendingOrder, cookie) { }

        public List<DeviceParameters> DeviceParameters { get; }
        public bool AscendingOrder { get; }
        public object Cookie { get; }

        public override bool Equals(object obj)
        {
            var parameters = obj as SearchParameters;
            // SequenceEqual makes order matter, so the same devices listed in another order are
            // unequal.
            return parameters != null &&
                   DeviceParameters.SequenceEqual(parameters.DeviceParameters) &&
                   AscendingOrder == parameters.AscendingOrder &&
                   EqualityComparer<object>.Default.Equals(Cookie, parameters.Cookie);
        }

        public override int GetHashCode()
        {
            var hashCode = 1459328517;
            // Entries are folded in list order, which matches the order-sensitive equality.
            this.DeviceParameters.ForEach(d => hashCode = hashCode * -1521134295 + d.GetHashCode());
            hashCode = hashCode * -1521134295 + AscendingOrder.GetHashCode();
            // The default comparer hashes a null cookie as 0.
            hashCode = hashCode * -1521134295 + EqualityComparer<object>.Default.GetHashCode(Cookie);
            return hashCode;
        }
    }
}
