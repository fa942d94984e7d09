/*
 * Drives the checkbox, two-state button, progress display and client-notification classes on the
 * shared UI thread, locating their inner controls with Find and firing clicks through their
 * protected On* methods with Raise. The notification tests switch EnvironmentType to SmartClient
 * and register a message receiver, undoing both in finally blocks because
 * EnvironmentManager.Instance is shared across tests.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Telvonex.OptimizerCommon.UI;
using Telvonex.OptimizerCommon.UI.Controls;
using Telvonex.OptimizerCommon.UI.Elements;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Xunit;
using Message = VideoOS.Platform.Messaging.Message;
using static Telvonex.Tests.OptimizerCommonUI.WinFormsControlsTests;

namespace Telvonex.Tests.OptimizerCommonUI
{
    /// <summary>
    /// Controls that load their layout and icons from the library's resources, and the client notifications.
    /// </summary>
    public class ThemedControlsTests
    {
        [Fact]
        public void XProtectCheckBoxTogglesOnAClickOfAnyPartAndKeepsItsTheme() => UiThread.Run(() =>
        {
            using (var checkBox = new XProtectCheckBox { Text = "Enable audio" })
            {
                var changes = 0;
                checkBox.CheckedChanged += (s, e) => changes++;
                var label = Find<Label>(checkBox);
                var icon = Find<PictureBox>(checkBox);

                // A click on the inner label toggles the box, and the icon's visibility follows
                // Checked.
                Raise(label, "OnClick", EventArgs.Empty);
                Assert.True(checkBox.Checked);
                Assert.True(icon.Visible);
                Assert.Equal(1, changes);

                // The theme's ForeColor reaches the label, and the change count staying at 1 shows
                // that setting Checked in code does not raise CheckedChanged.
                checkBox.ApplyTheme(new Theme { ForeColor = Color.Red, BackColor = Color.Black });
                checkBox.Checked = false;
                Assert.Equal("Enable audio", label.Text);
                Assert.Equal(Color.Red, label.ForeColor);
                Assert.False(icon.Visible);
                Assert.Equal(1, changes);
            }
        });

        [Fact]
        public void TwoStateButtonSwitchesOnlyWhenTheOtherHalfIsClicked() => UiThread.Run(() =>
        {
            using (var button = new TwoStateButton { TextLeft = "Live", TextRight = "Playback" })
            {
                var changes = 0;
                button.SelectionChanged += (s, e) => changes++;
                // Labels are collected from all nested controls, since each half's label sits
                // below the button's direct children.
                var labels = button.Controls.Cast<Control>().SelectMany(Descendants).OfType<Label>().ToList();
                var left = labels.Single(l => l.Text == "Live");
                var right = labels.Single(l => l.Text == "Playback");

                // Clicking the half that is already selected raises no SelectionChanged and keeps
                // its selected text colour.
                Raise(left, "OnClick", EventArgs.Empty);
                Assert.Equal(0, changes);
                Assert.Equal(button.SelectedTextColor, left.ForeColor);

                Raise(right, "OnClick", EventArgs.Empty);
                Assert.False(button.LeftSelected);
                Assert.Equal(1, changes);
                Assert.Equal(button.SelectedTextColor, right.ForeColor);
                Assert.Equal(button.TextColor, left.ForeColor);
                // After the switch the right label's grandparent takes ColorRight, and the left
                // label falls back to TextColor.
                Assert.Equal(button.ColorRight, right.Parent.Parent.BackColor);

                using (var icon = new Bitmap(8, 8))
                {
                    // Setting IconLeft back to null leaves it null, so the button holds no image
                    // when the bitmap is disposed.
                    button.IconLeft = icon;
                    button.IconLeft = null;
                    Assert.Null(button.IconLeft);
                }
            }
        });

        /// <summary>
        /// Yields the control itself and then every nested control, depth first, by recursing into
        /// each child's Controls.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control control) =>
            new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(Descendants));

        [Fact]
        public void ProgressDisplayShowsTheFinalMessageAndClosesItselfAfterTheDelay() => UiThread.Run(() =>
        {
            using (var display = new ProgressDisplay("Exporting ...") { WindowLocation = new Point(40, 30) })
            {
                display.Show();
                // WindowLocation is applied when the display is shown, giving this exact location.
                Assert.Equal(new Point(40, 30), display.Location);
                var marquee = Find<MarqueeBar>(display);
                Assert.True(marquee.Visible);

                // With autoClose and a 100 ms duration, Close hides the marquee at once, shows the
                // final text in the label, and disposes the form after the delay.
                display.Close("Export done", autoClose: true, closeMessageDuration: 100);
                Assert.False(marquee.Visible);
                Assert.Equal("Export done", Find<Label>(display).Text);

                var until = DateTime.Now.AddSeconds(20);
                // The delayed close arrives through the message loop, so the loop pumps messages
                // for up to 20 seconds until the display is disposed.
                while (!display.IsDisposed && DateTime.Now < until)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.True(display.IsDisposed);
            }
        });

        [Fact]
        public void InfoDisplayInTheClientRaisesAndRemovesOneNotificationPerId() => UiThread.Run(() =>
        {
            var commands = new System.Collections.Generic.List<SmartClientMessageData>();
            // The receiver collects every SmartClientMessageCommand, so the list shows exactly
            // what the display sends to the client.
            var receiver = EnvironmentManager.Instance.RegisterReceiver((m, d, s) => { commands.Add((SmartClientMessageData)m.Data); return null; }, new MessageIdFilter(MessageId.SmartClient.SmartClientMessageCommand));
            var type = EnvironmentManager.Instance.EnvironmentType;
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.SmartClient;
            try
            {
                var id = Guid.NewGuid();
                using (var display = new InfoDisplay("Camera 1 is offline"))
                {
                    display.ShowAsNotification(id);
                }

                // Single shows that showing the notification sent one command and disposing the
                // display sent none.
                Assert.Equal("Camera 1 is offline", commands.Single().Message);
                Assert.Equal(id, commands.Single().MessageId);

                // Removing sends a command with the same id and a null message.
                InfoDisplay.RemoveNotification(id);
                Assert.Equal(id, commands.Last().MessageId);
                Assert.Null(commands.Last().Message);
            }
            finally
            {
                EnvironmentManager.Instance.EnvironmentType = type;
                EnvironmentManager.Instance.UnRegisterReceiver(receiver);
            }
        });

        [Fact]
        public void SmartClientNotificationAnswersTheClientsIndicationsForItsOwnId() => UiThread.Run(() =>
        {
            var id = Guid.NewGuid();
            using (var notification = new SmartClientNotification(id))
            {
                int clicked = 0, closed = 0;
                notification.OnButtonClicked += (s, e) => clicked++;
                notification.OnClose += (s, e) => closed++;

                // A click indication for another id is ignored, so only the second one counts; the
                // removal indication raises OnClose once.
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SmartClientMessageButtonClickedIndication, Guid.NewGuid()));
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SmartClientMessageButtonClickedIndication, id));
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SmartClientMessageRemovedIndication, id));

                Assert.Equal(1, clicked);
                Assert.Equal(1, closed);
            }
        });
    }
}
