using System;
using System.ComponentModel;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Persistence.Stores
{
    /// <summary>
    /// Stores the <see cref="Persistence.Stores.UserNotificationState"/> privately for the current user.
    /// </summary>
    [Localizable(false)]
    public class UserNotificationStateStore : MilestoneObjectStoreService<UserNotificationState>
    {
        public UserNotificationStateStore()
            : base(new Guid("CF5F29C6-F757-4B08-8C65-FF0A158994F6"), true, name: nameof(UserNotificationState))
        {
            // Suppress very verbose log
            DebugLogging = false;
        }
    }
}
