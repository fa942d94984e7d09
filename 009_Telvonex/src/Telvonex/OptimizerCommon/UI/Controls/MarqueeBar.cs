using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    /// <summary>
    /// A marquee bar (standard Windows indeterminate bar replacement without the opacity issue)
    /// </summary>
    internal class MarqueeBar : Control
    {
        private Timer timer;
        private DateTime startTime;

        private double revPerSec = 0.5;

        /// <summary>
        /// Constructor
        /// </summary>
        public MarqueeBar()
        {
            DoubleBuffered = true;
        }

        /// <summary>
        /// Starts marquee
        /// </summary>
        public void Start()
        {
            // position is computed from elapsed time, not from tick count, since ticks may be delayed
            timer?.Dispose();
            timer = new Timer { Interval = 10 };
            timer.Tick += (s, a) =>
            {
                Invalidate();
            };

            startTime = DateTime.Now;
            timer.Start();
        }

        /// <summary>
        /// Stops marquee
        /// </summary>
        public void Stop()
        {
            timer?.Stop();
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer?.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            using (var backBrush = new SolidBrush(BackColor))
                g.FillRectangle(backBrush, e.ClipRectangle);

            if (timer != null && timer.Enabled)
            {
                var rect = ClientRectangle;

                // ball size
                rect.Width = rect.Width / 4;

                // time diff from start
                var tim = DateTime.Now - startTime;

                // x position
                var i = (int)(tim.TotalSeconds * revPerSec % 1 * (ClientRectangle.Width + 2 * rect.Width)) - rect.Width;

                rect.Location = new Point(i, 0);
                using (var foreBrush = new SolidBrush(ForeColor))
                    g.FillRectangle(foreBrush, rect);
            }

            // to have a frame at design time
            if (DesignMode)
            {
                var rect = e.ClipRectangle;
                rect.Size -= new Size(1, 1);
                using (var pen = new Pen(Color.LightGray))
                    g.DrawRectangle(pen, rect);
            }
        }
    }
}
