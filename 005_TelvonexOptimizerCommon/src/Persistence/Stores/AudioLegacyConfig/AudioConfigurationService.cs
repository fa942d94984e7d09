using System;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig
{
    /// <summary>
    /// The audio groups of the site the application is logged in to, stored in the VMS.
    /// </summary>
    public class AudioConfigurationService : MilestoneObjectStoreService<AudioConfiguration>, IAudioConfigurationService
    {
        internal static readonly Guid StoreId = new Guid("9C4E2B71-5D3A-4F86-A1E0-7B2C9D4F6A13");

        public AudioConfigurationService()
            : base(StoreId, false, "AudioConfiguration")
        {
        }

        public bool IsConfigurationVersionCorrect()
        {
            return Load().Version == AudioConfiguration.CurrentVersion;
        }
    }
}
