/*
 * Shows a line of text either in a modal themed dialog with a copy button or, when running inside
 * the Smart Client, as a client notification. Notifications raised this way are kept in a static
 * map keyed by message id. Every instance shares that map, so a later RemoveNotification call with
 * the same id can hide a notification that another dialog raised.
 */
using Telvonex.OptimizerCommon.UI.Util;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.UI.Elements
{
    /// <summary>
    /// Dialog used for displaying info.
    /// </summary>
    public partial class InfoDisplay : OptimizerForm
    {
        /// <summary>
        /// Holds at most one notification per message id: the first one shown for that id.
        /// </summary>
        private static Dictionary<object, SmartClientNotification> notificationMap = new Dictionary<object, SmartClientNotification>();

        /// <summary>
        /// The content of the info display.
        /// </summary>
        public string InfoText { get; }

        /// <summary>
        /// Creates the info display dialog box.
        /// </summary>
        /// <param name="text">The text shown on the dialog box.</param>
        public InfoDisplay(string text)
        {
            InfoText = text;

            InitializeComponent();
            ClientControl.Instance.RegisterUIControlForAutoTheming(this);
            // Recolors the copy icon to the theme's text color so it stays visible on both light
            // and dark themes.
            copyButton.Image = ImageManipulator.Colorize(copyButton.Image, ClientControl.Instance.Theme.TextColor);
            infoLabel.Text = InfoText;
        }

        /// <summary>
        /// Removes notification if present in the notification map collection.
        /// </summary>
        /// <param name="messageId">Notification id to be removed.</param>
        public static void RemoveNotification(object messageId)
        {
            // An id that was never shown, or was already removed, is ignored.
            if (notificationMap.ContainsKey(messageId))
            {
                notificationMap[messageId].Hide();
                notificationMap.Remove(messageId);
            }
        }

        /// <summary>
        /// Shows the dialog box as a Notification. If running in the Smart Client, Smart Client Notification will be used.
        /// Otherwise, the dialog box is shown.
        /// </summary>
        public void ShowAsNotification(object messageId)
        {
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClient)
            {
                var notification = new SmartClientNotification(messageId);
                notification.Show(InfoText);
                // If the id is already mapped, the earlier notification stays in the map and the
                // one just sent is not recorded.
                if (!notificationMap.ContainsKey(messageId))
                {
                    notificationMap.Add(messageId, notification);
                }
            }
            else
            {
                // Outside the Smart Client the form is shown modally, and this call blocks until
                // the user closes it; the message id is not used here.
                ShowDialog();
            }
        }

        /// <summary>
        /// Copy the message displayed in the dialog box to the clipboard.
        /// </summary>
        private void CopyButton_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(infoLabel.Text);
        }
    }
}
