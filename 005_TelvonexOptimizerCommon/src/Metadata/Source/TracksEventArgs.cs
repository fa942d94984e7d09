/*
 * Carries one consolidated analytics object description with the device it came from and the
 * caller's cookie.
 */
using Telvonex.OptimizerCommon.Metadata.Analytics.Consolidated;
using System;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public class TracksEventArgs : EventArgs
    {
        public TracksEventArgs(AnalyticsObjectDescription analyticsObjectDescription, Item device, object cookie)
        {
            AnalyticsObjectDescription = analyticsObjectDescription;
            Device = device;
            Cookie = cookie;
        }

        public AnalyticsObjectDescription AnalyticsObjectDescription { get; }

        public Item Device { get; }

        public object Cookie { get; }
    }
}
