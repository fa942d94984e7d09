/*
 * Drives one client notification identified by a caller-supplied message id, both as a plain
 * notifier and as an IProgress<double> sink. The constructor registers two platform message
 * receivers, one for button clicks and one for removal. Each raises its event only when the
 * incoming message carries this instance's id. Show and Report send SmartClientMessageCommand with
 * one shared data object, so each send carries the latest text, type, button and progress
 * together. Hide sends the same command with a fresh object holding only the id. Dispose hides the
 * notification and unregisters both receivers; an instance that is not disposed keeps receiving
 * messages.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.UI.Elements
{
    /// <summary>
    /// This class has methods and events to show Smart Client Notification or Toast message.
    /// This can be used when working in Online or Client mode to show notification about task activities.
    /// </summary>
    public class SmartClientNotification : IDisposable, IProgress<double>
    {
        /// <summary>
        /// This event is fired when the Close button of SmartClient Notification is clicked.
        /// </summary>
        public event EventHandler OnClose;

        /// <summary>
        /// This event is fired when a clickable button of the SmartClient Notification is clicked.
        /// </summary>
        public event EventHandler OnButtonClicked;

        /// <summary>
        /// Holds the handles returned by RegisterReceiver, which are needed to unregister in
        /// Dispose.
        /// </summary>
        private List<object> messageRegistrationObjects = new List<object>();
        /// <summary>
        /// Its fields build up across Show and Report calls, so Report before any Show sends the id
        /// and progress with the other fields at their defaults.
        /// </summary>
        private readonly SmartClientMessageData notificationMessageData;

        /// <summary>
        /// Constructor to create SmartClientNotification.
        /// </summary>
        /// <param name="messageId">An unique id for each notification. This id can be used to track (eg. mapping) the event occurance for shown notification.</param>
        public SmartClientNotification(object messageId)
        {
            notificationMessageData = new SmartClientMessageData();
            notificationMessageData.MessageId = messageId;

            // Each receiver gets every message of its kind from the platform; the id check inside
            // each handler narrows it to this notification.
            messageRegistrationObjects.Add(EnvironmentManager.Instance.RegisterReceiver(SmartClientMessageButtonClickedIndicationReceiver, new MessageIdFilter(MessageId.SmartClient.SmartClientMessageButtonClickedIndication)));
            messageRegistrationObjects.Add(EnvironmentManager.Instance.RegisterReceiver(SmartClientMessageRemovedIndicationReceiver, new MessageIdFilter(MessageId.SmartClient.SmartClientMessageRemovedIndication)));
        }

        /// <summary>
        /// Publish the Notification message to the StackBar.
        /// </summary>
        /// <param name="text">The notification text to be published.</param>
        /// <param name="button">The button text if any displayed at the end of the notification.</param>
        /// <param name="type">The type of the notification. <see cref="SmartClientMessageDataType"/></param>
        public void Show(string text, SmartClientMessageDataType type = SmartClientMessageDataType.Message, string button = null)
        {
            notificationMessageData.MessageType = type;
            // Priority is always Normal; no parameter changes it.
            notificationMessageData.Priority = SmartClientMessageDataPriority.Normal;
            notificationMessageData.Message = text;

            // A null or empty button leaves any earlier ButtonText in place, so a button set by a
            // previous Show stays on later calls.
            if (!string.IsNullOrEmpty(button))
            {
                notificationMessageData.ButtonText = button;
            }

            // If the loaded platform assembly lacks IsClosable, the failure arises when
            // SetClosableProperty is compiled at its first call, which happens inside this try.
            // The failure is ignored, and the message is still sent without a close mark.
            try
            {
                // This is to set IsClosable to true. This will add (X) image in notification for closing it manually.
                // This is only available in VMS 2022R3 or later
                // This is a safe but temporary solution if client is running 2022R2 but building with Mip sdk version 21.2 and this line will run into exception.
                SetClosableProperty(notificationMessageData);
            }
            catch (Exception)
            {
                // No need to do anything here.
            }

            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SmartClientMessageCommand, notificationMessageData));
        }

        /// <summary>
        /// Direct method to hide the notification.
        /// </summary>
        public void Hide()
        {
            // Uses a new object carrying only the id, so the stored text and progress stay intact
            // for a later Show or Report to send again.
            SmartClientMessageData messageData = new SmartClientMessageData();
            messageData.MessageId = notificationMessageData.MessageId;

            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SmartClientMessageCommand, messageData));
        }

        /// <summary>
        /// Updates the task progress of the notification and sends it again.
        /// </summary>
        /// <param name="value">Value should be a number between 0 to 1.</param>
        public void Report(double value)
        {
            // The value is passed through as given, with no clamping to the 0 to 1 range.
            notificationMessageData.TaskProgress = value;
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SmartClientMessageCommand, notificationMessageData));
        }

        #region IDisposable Support
        private bool disposedValue; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing, so Hide and unregistering run only
            // once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Hide the notification
                    Hide();

                    // Unregister
                    foreach (object messageRegistrationObject in messageRegistrationObjects)
                    {
                        EnvironmentManager.Instance.UnRegisterReceiver(messageRegistrationObject);
                    }

                    messageRegistrationObjects.Clear();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// In VMS 2022R3 or later versions 'IsClosable' property is added to <see cref="SmartClientMessageData"/>
        /// This bool value will add a close button to the notification in SC.
        /// The caller wraps this method in a try catch.
        /// </summary>
        /// <param name="data"><see cref="SmartClientMessageData"/></param>
        private void SetClosableProperty(SmartClientMessageData data)
        {
            data.IsClosable = true;
        }

        private object SmartClientMessageButtonClickedIndicationReceiver(Message message, FQID sender, FQID related)
        {
            try
            {
                // Raises the event only for messages about this notification's id.
                if (Equals(message.Data, notificationMessageData.MessageId))
                {
                    OnButtonClicked?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from event handlers are caught and tracked, so they never propagate
                // back into the platform's message dispatch.
                Tracker.Instance.TrackException(ex);
            }

            // Returning null gives the sender no reply.
            return null;
        }

        private object SmartClientMessageRemovedIndicationReceiver(Message message, FQID sender, FQID related)
        {
            try
            {
                if (Equals(message.Data, notificationMessageData.MessageId))
                {
                    OnClose?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }

            return null;
        }
    }
}
