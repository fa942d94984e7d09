using System;

namespace Telvonex.OptimizerCommon.Persistence.Stores
{
    /// <summary>
    /// Stores a user state to show notifications.
    /// </summary>
    [Serializable]
    public class UserNotificationState
    {
        /// <summary>
        /// Date and time to wait until sending the next update notification, if a new update is deployed. Used to
        /// implement the "Remind me later" button.
        /// </summary>
        public DateTime? NextUpdateNotification { get; set; }
    }
}
