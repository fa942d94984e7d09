/*
 * Persists, for each user, the nullable time of the next update notification under a fixed Guid,
 * with the store's debug logging turned off.
 */
using System;
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.Persistence.Stores
{
    [Serializable]
    internal class UserNotificationState
    {
        public DateTime? NextUpdateNotification { get; set; } = null;
    }

    [Localizable(false)]
    internal class UserNotificationStateStore : MilestoneObjectStoreService<UserNotificationState>
    {
        /// <summary>
        /// Passing true keeps the stored object private to the current user.
        /// </summary>
        public UserNotificationStateStore() : base(new Guid("CF5F29C6-F757-4B08-8C65-FF0A158994F6"), true, "UserNotificationState")
        {
            DebugLogging = false;
        }
    }
}
