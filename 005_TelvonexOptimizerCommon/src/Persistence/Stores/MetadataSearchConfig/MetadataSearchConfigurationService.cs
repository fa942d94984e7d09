/*
 * Loads the metadata search configuration from a fixed item of the item store, and on every Load
 * logs a newly seen version and rejects versions this client cannot read; Save and Exists are
 * inherited and skip the version check.
 */
using Telvonex.LoggerRegistryConfig;
using System;
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.Persistence.Stores.MetadataSearchConfig
{
    [Localizable(false)]
    public class MetadataSearchConfigurationService : MilestoneItemStoreService<MetadataSearchConfiguration>
    {
        public MetadataSearchConfigurationService() : 
            base(new Guid("792405A1-91DB-43B6-B836-73394A5345D0"))
        {
        }

        public override MetadataSearchConfiguration Load()
        {
            var configuration = base.Load();
            // The static field makes the log line appear once per distinct version for the
            // process, not once per call.
            if (!configuration.Version.Equals(loggedMetadataSearchConfigurationVersion))
            {
                // Not logged every time, to not become to expensive
                loggedMetadataSearchConfigurationVersion = configuration.Version;
                Log.Debug("Loaded MetadataSearchConfiguration (version " + configuration.Version.ToString(2) + ")");
            }

            // A stored version newer than CurrentVersion, or one with a different major number,
            // throws IncompatibleVersionException; for example, with 1.0 current, 1.3 and 2.0 are
            // both rejected.
            if (configuration.Version > MetadataSearchConfiguration.CurrentVersion ||
                configuration.Version.Major != MetadataSearchConfiguration.CurrentVersion.Major)
            {
                throw new IncompatibleVersionException("MetadataSearchConfiguration version " + configuration.Version.ToString(2) +
                    " not supported by this client (" + MetadataSearchConfiguration.CurrentVersion.ToString(2));
            }

            return configuration;
        }

        private static Version loggedMetadataSearchConfigurationVersion;
    }
}
