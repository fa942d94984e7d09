/*
 * Holds helpers used by both UI test classes and tests for the library's painted and composite
 * controls, each run through UiThread.Run so controls are made and pumped on the one message-loop
 * thread. Paint renders a control to a bitmap, Shows scans a bitmap's middle row for a colour,
 * Find walks the control tree, and Raise calls a control's protected On* method by reflection to
 * fire its events without real input.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Telvonex.OptimizerCommon.UI;
using Telvonex.OptimizerCommon.UI.Controls;
using Telvonex.OptimizerCommon.UI.Elements;
using Telvonex.OptimizerCommon.UI.Util;
using VideoOS.Platform;
using Xunit;

namespace Telvonex.Tests.OptimizerCommonUI
{
    /// <summary>
    /// The library's WinForms controls, shown under Xvfb and driven through their own events.
    /// </summary>
    public class WinFormsControlsTests
    {
        internal static Bitmap Paint(Control control)
        {
            // The bitmap has the control's size and receives its whole area.
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
            return bitmap;
        }

        /// <summary>
        /// Children are checked in order, and each child's subtree is searched before the next
        /// sibling; the parent itself is never matched and null comes back when nothing fits. A
        /// Label inside a first Panel wins over a Label that is a later direct child.
        /// </summary>
        internal static T Find<T>(Control parent) where T : Control =>
            parent.Controls.Cast<Control>().Select(c => c as T ?? Find<T>(c)).FirstOrDefault(c => c != null);

        /// <summary>
        /// Looks up a non-public instance method, including protected ones inherited from Control,
        /// taking exactly the argument's runtime type; if none matches, GetMethod returns null and
        /// Invoke throws NullReferenceException.
        /// </summary>
        internal static void Raise(Control control, string onMethod, EventArgs args) =>
            control.GetType().GetMethod(onMethod, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null)
                .Invoke(control, new object[] { args });

        /// <summary>
        /// Only the middle row is scanned: for a bar 10 pixels high, row 5, compared by ARGB value.
        /// </summary>
        private static bool Shows(Bitmap bitmap, Color color) =>
            Enumerable.Range(0, bitmap.Width).Any(x => bitmap.GetPixel(x, bitmap.Height / 2).ToArgb() == color.ToArgb());

        [Fact]
        public void MarqueeBarRunsUntilEveryPairedStartIsStopped() => UiThread.Run(() =>
        {
            using (var bar = new MarqueeBar { Size = new Size(200, 10), BackColor = Color.White, ForeColor = Color.Blue })
            {
                // Starts are counted, so after two Starts one Stop leaves the bar animating and
                // only the second Stop clears it.
                bar.Start();
                bar.Start();
                Thread.Sleep(500);
                Assert.True(Shows(Paint(bar), Color.Blue));

                bar.Stop(true);
                Assert.True(Shows(Paint(bar), Color.Blue));

                bar.Stop(true);
                Assert.False(Shows(Paint(bar), Color.Blue));
            }
        });

        [Fact]
        public void TelvonexProgressBarFillsItsShareFromTheLeft() => UiThread.Run(() =>
        {
            // Progress 0.5 on a 100-pixel bar fills pixels 0 to 49, so pixel 25 is blue and pixel
            // 75 is white.
            using (var bar = new TelvonexProgressBar { Size = new Size(100, 10), BackColor = Color.White, ForeColor = Color.Blue, Progress = 0.5 })
            {
                var bitmap = Paint(bar);

                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(25, 5).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(75, 5).ToArgb());

                // A repaint of the right half only still measures the fill by the whole bar.
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // The clip covers x 50 to 99. If the fill were measured against the clip's
                    // 50-pixel width, half of it would paint x 50 to 74 and pixel 60 would turn
                    // blue.
                    Raise(bar, "OnPaint", new PaintEventArgs(graphics, new Rectangle(50, 0, 50, 10)));
                }

                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(60, 5).ToArgb());
            }
        });

        [Fact]
        public void SmartLinkLabelTurnsBracketedWordsIntoLinks() => UiThread.Run(() =>
        {
            using (var label = new SmartLinkLabel { MarkupText = "Open [settings] or [help]" })
            {
                // Brackets are removed, each link is named by its bracketed word, and starts count
                // in the stripped text: "Open " is 5 characters, and "Open settings or " is 17.
                Assert.Equal("Open settings or help", label.Text);
                Assert.Equal(new[] { "settings", "help" }, label.Links.Cast<LinkLabel.Link>().Select(l => l.Name));
                Assert.Equal(new[] { 5, 17 }, label.Links.Cast<LinkLabel.Link>().Select(l => l.Start));
            }
        });

        [Fact]
        public void NotificationBarEnterActsOnTheFirstLinkOrCloses() => UiThread.Run(() =>
        {
            using (var bar = new NotificationBar(new Bitmap(8, 8)) { Info = "Camera lost. [Retry] or [Ignore]", EnableUserInput = true })
            {
                int clicked = -1, closed = 0;
                bar.OnLinkClicked += (s, e) => clicked = bar.ClickedLinkIndex;
                bar.OnClose += (s, e) => closed++;
                var input = Find<TextBox>(bar);

                // Enter in the input box acts on the first link, giving index 0 and name Retry,
                // and the label shows the text without brackets.
                Raise(input, "OnKeyUp", new KeyEventArgs(Keys.Return));
                Assert.Equal(0, clicked);
                Assert.Equal("Retry", bar.ClickedLinkName);
                Assert.Equal("Camera lost. Retry or Ignore", Find<LinkLabel>(bar).Text);

                bar.Info = "Nothing to do";
                // With no link in the text, Enter raises OnClose once instead.
                Raise(input, "OnKeyUp", new KeyEventArgs(Keys.Return));
                Assert.Equal(1, closed);
            }
        });

        [Fact]
        public void NotificationBarContainerIsShownOnlyWhileItHoldsBars() => UiThread.Run(() =>
        {
            using (var container = new NotificationBarContainer())
            using (var first = new NotificationBar(new Bitmap(8, 8)))
            using (var second = new NotificationBar(new Bitmap(8, 8)))
            {
                container.ShowNotificationBar(first);
                // Showing the same bar twice keeps one copy, so three calls leave two controls.
                container.ShowNotificationBar(second);
                container.ShowNotificationBar(first);
                Assert.Equal(2, container.Controls.Count);

                // The container stays visible while any bar remains and hides once the last one is
                // removed.
                container.HideNotificationBar(first);
                Assert.True(container.Visible);
                container.HideNotificationBar(second);
                Assert.False(container.Visible);
            }
        });

        [Fact]
        public void SplitButtonOpensItsMenuFromTheArrowAndClicksElsewhere() => UiThread.Run(() =>
        {
            using (var form = new Form())
            using (var button = new SplitButton { Size = new Size(120, 30) })
            {
                form.Controls.Add(button);
                form.Show();
                var clicks = 0;
                button.Click += (s, e) => clicks++;
                button.AddMenuOption("Export", (s, e) => { });

                // A press at x 10 of a 120-pixel button counts as a plain click and leaves the
                // menu closed.
                Raise(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 15, 0));
                Assert.Equal(1, clicks);
                Assert.False(button.ContextMenuStrip.Visible);

                // A press at x 115, near the right edge, opens the menu without counting a click;
                // the menu is closed again afterwards.
                Raise(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 115, 15, 0));
                Assert.Equal(1, clicks);
                Assert.True(button.ContextMenuStrip.Visible);
                button.ContextMenuStrip.Close();
            }
        });

        [Fact]
        public void IconButtonKeepsTheClientThemeBackground() => UiThread.Run(() =>
        {
            using (var button = new IconButton())
            {
                // The assigned red is not kept; BackColor stays the client theme's background
                // colour.
                button.BackColor = Color.Red;

                Assert.Equal(ClientControl.Instance.Theme.BackgroundColor, button.BackColor);
            }
        });

        [Fact]
        public void ImageManipulatorRecoloursOnlyVisiblePixelsAndClampsBrightness() => UiThread.Run(() =>
        {
            var image = new Bitmap(2, 1);
            image.SetPixel(0, 0, Color.FromArgb(255, 200, 100, 0));
            image.SetPixel(1, 0, Color.FromArgb(0, 10, 10, 10));

            // A factor of 1.5 turns 200,100,0 into 300,150,0, and red is clamped to 255; the fully
            // transparent pixel keeps alpha 0.
            var brighter = (Bitmap)image.AdjustBrightness(1.5);
            Assert.Equal(Color.FromArgb(255, 255, 150, 0).ToArgb(), brighter.GetPixel(0, 0).ToArgb());
            Assert.Equal(0, brighter.GetPixel(1, 0).A);

            // Colorize turns the opaque pixel fully blue and leaves the transparent one at alpha
            // 0.
            var tinted = (Bitmap)image.Colorize(Color.Blue);
            Assert.Equal(Color.Blue.ToArgb(), tinted.GetPixel(0, 0).ToArgb());
            Assert.Equal(0, tinted.GetPixel(1, 0).A);
        });
    }
}
