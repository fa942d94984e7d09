/*
 * Binds AudioConfiguration to a fixed VMS object store id, which the read-only variant reuses. It
 * also checks whether the stored version can be read.
 */
using System;
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig
{
    /// <summary>
    /// The legacy audio groups of this site, stored in the VMS.
    /// </summary>
    [Localizable(false)]
    public class AudioConfigurationService : MilestoneObjectStoreService<AudioConfiguration>, IAudioConfigurationService
    {
        internal static readonly Guid StoreId = new Guid("3A7F52D8-6B0E-4C19-8E25-9D4C7B1A6F03");

        public AudioConfigurationService()
            : base(StoreId, false, name: nameof(AudioConfiguration))
        {
        }

        public bool IsConfigurationVersionCorrect()
        {
            var version = Load().Version;
            // Only the same major with no newer version is accepted. Against 1.0, a stored 1.0
            // passes, while 1.1 and 0.9 both fail.
            return version <= AudioConfiguration.CurrentVersion && version.Major == AudioConfiguration.CurrentVersion.Major;
        }
    }
}
