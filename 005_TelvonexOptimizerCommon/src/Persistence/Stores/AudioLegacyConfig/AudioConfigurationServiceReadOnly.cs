using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig
{
    /// <summary>
    /// The audio groups stored for a site of a federated system, for reading. The options store is
    /// reached through the configuration of the site logged in to.
    /// </summary>
    public class AudioConfigurationServiceReadOnly : MilestoneObjectStoreService<AudioConfiguration>
    {
        public AudioConfigurationServiceReadOnly(ServerId siteId)
            : base(AudioConfigurationService.StoreId, false, "AudioConfiguration " + siteId?.ServerHostname)
        {
        }
    }
}
