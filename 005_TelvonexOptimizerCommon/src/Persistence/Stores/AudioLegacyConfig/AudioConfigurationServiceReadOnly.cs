using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig
{
    /// <summary>
    /// The legacy audio groups of another site of a federated VMS, read only.
    /// </summary>
    public class AudioConfigurationServiceReadOnly : MilestoneMIPItemService<AudioConfiguration>
    {
        public AudioConfigurationServiceReadOnly(ServerId siteId)
            : base(AudioConfigurationService.StoreId, siteId)
        {
        }
    }
}
