using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Persistence.Stores
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// User specific state regarding notifications.
    /// </summary>
    [Serializable]
    internal class UserNotificationState
    {
        /// <summary>
        /// Gets or sets the time before which availability of new versions should not generate popup notifications.
        /// </summary>
        public DateTime? NextUpdateNotification { get; set; }
    }

    [global::System.ComponentModel.Localizable(false)]
    internal class UserNotificationStateStore : MilestoneObjectStoreService<UserNotificationState>
    {
        public UserNotificationStateStore()
            : base(new Guid("CF5F29C6-F757-4B08-8C65-FF0A158994F6"), true, "UserNotificationState")
        {
            DebugLogging = false;
        }
    }
}
