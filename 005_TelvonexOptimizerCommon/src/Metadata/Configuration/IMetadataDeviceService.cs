/*
 * Declares how the metadata items under a hardware item are listed. For each one, events data and
 * analytics data are checked and switched on or off separately.
 */
using System.Collections.Generic;
using VideoOS.ConfigurationAPI;

namespace Telvonex.OptimizerCommon.Metadata.Configuration
{
    public interface IMetadataDeviceService
    {
        List<ConfigurationItem> GetMetadataConfigurationItems(ConfigurationItem hardwareItem);

        bool IsEventsDataEnabled(ConfigurationItem metadata);

        bool IsAnalyticsDataEnabled(ConfigurationItem metadata);

        void ConfigureEventSupport(ConfigurationItem metadata, bool enable);

        void ConfigureAnalyticsSupport(ConfigurationItem metadata, bool enable);
    }
}
