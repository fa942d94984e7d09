/*
 * A button that paints only a background and its Image, centred, with the image tinted by state. A
 * pressed button gets a blue tint, and hovering brightens or darkens the image depending on the
 * client theme. Otherwise the image is tinted grey. The mouse overrides record the state and
 * repaint. The back colour is forced to the client theme's background colour whenever the parent
 * or the colour itself changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Telvonex.OptimizerCommon.UI.Util;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    public class IconButton : Button
    {
        private bool isDown;
        private bool isHover;

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            isDown = true;
            base.OnMouseDown(mevent);
            Invalidate();
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            isHover = true;
            base.OnMouseEnter(e);
            Invalidate();
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            isHover = false;
            base.OnMouseLeave(e);
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            isDown = false;
            base.OnMouseUp(mevent);
            Invalidate();
        }

        protected override void OnParentBackColorChanged(System.EventArgs e)
        {
            if (Parent != null)
            {
                BackColor = ClientControl.Instance.Theme.BackgroundColor;
            }

            base.OnParentBackColorChanged(e);
        }

        /// <summary>
        /// Any colour assigned from outside is replaced by the theme colour once base handling has
        /// run.
        /// </summary>
        protected override void OnBackColorChanged(System.EventArgs e)
        {
            base.OnBackColorChanged(e);
            BackColor = ClientControl.Instance.Theme.BackgroundColor;
        }

        protected override void OnParentChanged(System.EventArgs e)
        {
            if (Parent != null)
            {
                BackColor = ClientControl.Instance.Theme.BackgroundColor;
            }

            base.OnParentChanged(e);
        }

        /// <summary>
        /// Without an Image only the background is drawn; Text is never painted.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush backgroundBrush = new SolidBrush(BackColor);
            Rectangle rectangle = new Rectangle(0, 0, Bounds.Width, Bounds.Height);

            e.Graphics.FillRectangle(backgroundBrush, rectangle);
            backgroundBrush.Dispose();

            if (Image != null)
            {
                // A negative inflate centres the image. A 40×40 button with a 32×32 image inflates
                // by -4, giving the rectangle (4, 4, 32, 32). A larger image widens the rectangle,
                // and the drawing is clipped.
                rectangle.Inflate((Image.Width - Bounds.Width) / 2, (Image.Height - Bounds.Height) / 2);
                Image icon = GetIcon();
                e.Graphics.DrawImageUnscaledAndClipped(icon, rectangle);
                // Colorize recolours the button's own image; only a brightness copy is disposed.
                if (icon != Image)
                {
                    icon.Dispose();
                }
            }
        }

        /// <summary>
        /// A new image variant is produced on each paint. Pressed takes precedence over hover.
        /// </summary>
        private Image GetIcon()
        {
            if (isDown)
            {
                return Image.Colorize(TelvonexColors.Blue3);
            }

            if (isHover)
            {
                if (ClientControl.Instance.Theme.ThemeType == ThemeType.Dark)
                {
                    // The factor is 1.3 on the dark theme and 0.7 otherwise.
                    return Image.AdjustBrightness(1.3);
                }
                return Image.AdjustBrightness(0.7);
            }

            return Image.Colorize(TelvonexColors.Grey6);
        }
    }
}
