/*
 * A table layout panel that stacks notification bars and stays hidden whenever it holds none.
 * ShowNotificationBar adds a bar once and makes the panel visible. HideNotificationBar removes it
 * and hides the panel when the last child is gone. ClearNotificationBars empties and hides the
 * panel in one step. The same bar instance can be shown again after being hidden. Because
 * visibility follows Controls.Count, any other control added to the panel directly keeps it
 * visible.
 */
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI.Elements
{
    /// <summary>
    /// Overrides the default TableLayoutPanel control so that
    /// TableLayoutPanel is an abstraction on top of control that will hide the control if no notification bars are visible.
    /// </summary>
    public class NotificationBarContainer : TableLayoutPanel
    {
        /// <summary>
        /// Hides itself by default and keeps its size small.
        /// </summary>
        public NotificationBarContainer()
        {
            // Starts hidden because it starts empty; AutoSize lets it grow with each added bar and
            // shrink back as bars leave.
            Visible = false;
            AutoSize = true;
            Margin = new Padding(0);
        }

        /// <summary>
        /// Shows the notification bar.
        /// If the notification bar is already added to the container then this method does nothing.
        /// Otherwise it will make itself visible and then add the notification bar to itself.
        /// </summary>
        /// <param name="notificationBar">A notification bar instance.</param>
        public void ShowNotificationBar(Control notificationBar)
        {
            // The check is by instance, so calling this again with the same bar changes nothing.
            if (!Controls.Contains(notificationBar))
            {
                Visible = true;
                Controls.Add(notificationBar);
                // The tab index follows the bar's position in the child collection, so the newest
                // bar is reached after the earlier ones.
                notificationBar.TabIndex = Controls.GetChildIndex(notificationBar);
                notificationBar.TabStop = true;
                notificationBar.Margin = new Padding(0);
                notificationBar.Dock = DockStyle.Fill;
            }
        }

        /// <summary>
        /// Hides the notification bar.
        /// If the notification bar is not contained inside this container, then the method does nothing.
        /// Otherwise it removes the notification bar.
        /// And then checks if there are any notification bars left.
        /// If no notification bars are left it hides itself.
        /// </summary>
        /// <param name="notificationBar">A notification bar instance.</param>
        public void HideNotificationBar(Control notificationBar)
        {
            if (Controls.Contains(notificationBar))
            {
                // Removing a bar does not dispose it, so the caller still owns it and may show it
                // again.
                Controls.Remove(notificationBar);

                if (Controls.Count == 0)
                {
                    Visible = false;
                }
            }
        }

        /// <summary>
        /// Clears and removes all notification bars.
        /// And then hides itself.
        /// </summary>
        public void ClearNotificationBars()
        {
            Controls.Clear();
            Visible = false;
        }
    }
}
