namespace Telvonex.OptimizerCommon
{
    /// <summary>
    /// Values of possible settings of notification
    /// </summary>
    public enum NotificationSetting
    {
        /// <summary>
        /// Notification setting is not set
        /// </summary>
        NotSet,

        /// <summary>
        /// Notification setting is enabled
        /// </summary>
        Enable,

        /// <summary>
        /// Notification setting is disabled
        /// </summary>
        Disable
    }
}
