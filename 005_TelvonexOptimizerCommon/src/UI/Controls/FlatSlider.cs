/*
 * A horizontal slider whose Value runs from 0 to 1, painted as a thin channel with a round thumb.
 * A mouse press starts a drag, and moving or releasing the mouse maps the X position back to a
 * value. The Value setter clamps the value, repaints and raises ValueChanged only on a real
 * change. IsInverted mirrors both the drawing and the mouse mapping, so value 0 sits at the right
 * edge.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Telvonex.OptimizerCommon.UI.Util;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    /// <summary>
    /// A flat slider that can only be styled in a Windows Forms UI.
    /// </summary>
    internal class FlatSlider : Control
    {
        /// <summary>
        /// Sizes in pixels; the thumb is 14 px across.
        /// </summary>
        private const int ChannelThickness = 3;
        private const int ThumbRadius = 7;

        private bool isInverted;
        private bool isDragging;
        /// <summary>
        /// Starts at the midpoint without raising ValueChanged.
        /// </summary>
        private double value = 0.5;

        public event EventHandler ValueChanged;

        public FlatSlider()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public double Value
        {
            get => value;
            set
            {
                var oldValue = this.value;
                // Out-of-range input is clamped: 1.3 becomes 1 and -0.2 becomes 0. Assigning the
                // current value repaints but raises no event.
                this.value = Math.Min(1, Math.Max(0, value));
                Invalidate();

                if (this.value != oldValue)
                {
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsDragging
        {
            get { return isDragging; }
        }

        public bool IsInverted
        {
            get => isInverted;
            set
            {
                isInverted = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rectangle = new Rectangle(0, 0, Bounds.Width, Bounds.Height);
            using (SolidBrush backBrush = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(backBrush, rectangle);
            }

            DrawChannel(e.Graphics, rectangle);
            DrawThumb(e.Graphics, rectangle);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            Invalidate();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            Invalidate();
            base.OnLostFocus(e);
        }

        /// <summary>
        /// A press off the thumb jumps to that spot, while a press on the thumb keeps the value so
        /// the thumb does not jump when grabbed. Both cases start a drag.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (Enabled)
            {
                Focus();
                if (!GetThumbRect(ClientRectangle).Contains(e.Location))
                {
                    Value = CalculateValueFromMousePos(e.Location);
                }

                isDragging = true;
                Invalidate();
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (isDragging)
            {
                Value = CalculateValueFromMousePos(e.Location);
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// The flag is cleared before the final value is set, so the thumb repaints in its normal
        /// colours.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;
                Value = CalculateValueFromMousePos(e.Location);
                Invalidate();
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Colour order: a disabled slider gets a grey border, and a dragged thumb gets a darker
        /// fill and border. Focus then overrides the border with blue in any state.
        /// </summary>
        private void DrawThumb(Graphics g, Rectangle rectangle)
        {
            SolidBrush fillBrush = new SolidBrush(Color.White);
            Pen borderPen = new Pen(TelvonexColors.Grey4);

            if (!Enabled)
            {
                borderPen.Color = TelvonexColors.Grey3;
            }
            else if (isDragging)
            {
                fillBrush.Color = TelvonexColors.Grey2;
                borderPen.Color = TelvonexColors.Grey6;
            }

            if (Focused)
            {
                borderPen.Color = TelvonexColors.Blue4;
            }

            Rectangle thumbRectangle = GetThumbRect(rectangle);
            g.FillEllipse(fillBrush, thumbRectangle);
            g.DrawEllipse(borderPen, thumbRectangle);
            fillBrush.Dispose();
            borderPen.Dispose();
        }

        private void DrawChannel(Graphics g, Rectangle rectangle)
        {
            SolidBrush backgroundBrush = new SolidBrush(TelvonexColors.Grey5);
            SolidBrush fillBrush = new SolidBrush(TelvonexColors.Blue4);

            if (!Enabled)
            {
                backgroundBrush.Color = TelvonexColors.Grey3;
                fillBrush.Color = TelvonexColors.Grey4;
            }

            // Shrinks the height to ChannelThickness, centred. For a 20 px tall control the
            // inflate is (3 - 20) / 2 = -8.5, giving a 3 px channel at y 8.5. Math.Min stops the
            // channel from growing when the control is under 3 px tall.
            RectangleF channelRectangle = rectangle;
            channelRectangle.Inflate(0, Math.Min(0, (ChannelThickness - channelRectangle.Height) / 2));

            var channelEndRectangle = channelRectangle;

            var actualValue = isInverted ? (1 - Value) : Value;
            // The fill covers actualValue of the width from the left. For a 200 px channel at
            // value 0.25 it is 50 px, or 150 px when inverted.
            channelEndRectangle.Width -= (float)(1 - actualValue) * channelRectangle.Width;

            g.FillRectangle(backgroundBrush, channelRectangle);
            g.FillRectangle(fillBrush, channelEndRectangle);
            backgroundBrush.Dispose();
            fillBrush.Dispose();
        }

        /// <summary>
        /// Example: width 214 and X 107 give (107 - 7) / 200 = 0.5. The result is not clamped here;
        /// the Value setter clamps it.
        /// </summary>
        private double CalculateValueFromMousePos(Point mouseLocation)
        {
            var value = (double)(mouseLocation.X - ThumbRadius) / (ClientRectangle.Width - 2 * ThumbRadius);

            if (isInverted)
            {
                return 1.0 - value;
            }

            return value;
        }

        /// <summary>
        /// Centre X is left + 7 + actualValue × (width - 15). For width 215 at 0.5 this gives 7 +
        /// 100 = 107, so the thumb spans x 100 to 114, vertically centred.
        /// </summary>
        private Rectangle GetThumbRect(Rectangle rectangle)
        {
            var actualValue = isInverted ? (1 - Value) : Value;
            var availableWidth = rectangle.Width - 2 * ThumbRadius - 1;
            var thumbCenter = new Point(rectangle.Left + ThumbRadius + (int)(actualValue * availableWidth), rectangle.Top + rectangle.Height / 2);

            return new Rectangle(thumbCenter.X - ThumbRadius, thumbCenter.Y - ThumbRadius, 2 * ThumbRadius, 2 * ThumbRadius);
        }
    }
}
