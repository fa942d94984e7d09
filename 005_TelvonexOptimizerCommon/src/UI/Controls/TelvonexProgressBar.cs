/*
 * A double-buffered control that paints a horizontal fill proportional to Progress. Setting a new
 * value triggers a repaint. OnPaint fills the background, draws a light gray border and then fills
 * from the left edge with ForeColor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    /// <summary>
    /// Simple progress bar.
    /// </summary>
    public class TelvonexProgressBar : Control
    {
        private double progress;

        /// <summary>
        /// Gets or sets the current progress that is displayed.
        /// </summary>
        public double Progress
        {
            get => this.progress; set
            {
                // Equal values are skipped, so repeated reports of the same progress cause no
                // repaint.
                if (value != this.progress)
                {
                    this.progress = value;
                    Invalidate();
                }
            }
        }

        public TelvonexProgressBar()
        {
            this.DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            using (SolidBrush backBrush = new SolidBrush(this.BackColor))
            {
                graphics.FillRectangle(backBrush, this.ClientRectangle);
            }
            Rectangle borderRectangle = this.ClientRectangle;
            // DrawRectangle covers one pixel beyond its width and height, so shrinking by one
            // keeps the right and bottom edges visible.
            borderRectangle.Size -= new Size(1, 1);
            using (Pen borderPen = new Pen(Color.LightGray))
            {
                graphics.DrawRectangle(borderPen, borderRectangle);
            }

            Rectangle result = this.ClientRectangle;
            // Progress is a fraction: 0.5 on a 200-pixel area fills 100 pixels.
            result.Width = (int)(this.Progress * this.ClientRectangle.Width);
            using (SolidBrush foreBrush = new SolidBrush(this.ForeColor))
            {
                graphics.FillRectangle(foreBrush, result);
            }
        }
    }
}
