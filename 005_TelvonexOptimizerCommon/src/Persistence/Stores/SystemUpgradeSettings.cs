using System;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores
{
    /// <summary>
    /// Loaded from and stored to <see cref="Persistence.Stores.SystemUpgradeSettingsStore"/>.
    /// </summary>
    [Serializable]
    public class SystemUpgradeSettings
    {
        /// <summary>
        /// Setting this to true will disable the upgrade notification message for the current server.
        /// </summary>
        [DataMember]
        public bool DisableUpgradeNotifications { get; set; }
    }
}
