/*
 * Pair of analytics capability sets, all those a device has and those enabled. The parameterless
 * constructor marks both Unknown, and both properties are get-only, so a state never changes after
 * construction.
 */
using System.Runtime.Remoting.Messaging;

namespace Telvonex.OptimizerCommon.Persistence.DeviceData.Data
{
    public class AnalyticsCapabilitiesState
    {
        public AnalyticsCapabilitiesState()
        {
            All = AnalyticsCapabilities.Unknown;
            Enabled = AnalyticsCapabilities.Unknown;
        }

        public AnalyticsCapabilitiesState(AnalyticsCapabilities allCapabilities, AnalyticsCapabilities enabledCapabilities)
        {
            All = allCapabilities;
            Enabled = enabledCapabilities;
        }

        public AnalyticsCapabilities All { get; }
        public AnalyticsCapabilities Enabled { get; }
    }
}
