using System;
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.Persistence.Stores
{
    /// <summary>
    /// Stores the system wide <see cref="SystemUpgradeSettings"/> in the server options.
    /// </summary>
    [Localizable(false)]
    public class SystemUpgradeSettingsStore : MilestoneObjectStoreService<SystemUpgradeSettings>
    {
        public SystemUpgradeSettingsStore()
            : base(new Guid("B8EEAE50-84A5-49DA-BE2D-32A82F4B7BBE"), false, name: nameof(SystemUpgradeSettings))
        {
            DebugLogging = false;
        }
    }
}
