/*
 * An indeterminate busy bar. While its timer runs, it repaints every 10 ms and draws a block a
 * quarter of the width sliding from left to right. The block's position comes from the time since
 * Start, not from a count of ticks. startCount lets paired Start and Stop(true) calls share one
 * bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI.Controls
{
	/// <summary>
	/// https://stackoverflow.com/questions/48430543/how-to-create-animated-marquee-bar
	/// </summary>
	public class MarqueeBar : System.Windows.Forms.Control
	{
		public MarqueeBar()
		{
			this.DoubleBuffered = true;
		}
		private System.Windows.Forms.Timer timer = null;
		public void Start()
		{
			this.timer?.Dispose();
			this.timer = new System.Windows.Forms.Timer();
			this.timer.Interval = 10;
			this.timer.Tick += (s, a) => this.Invalidate();
			this.startTime = DateTime.Now;
			this.timer.Start();
			this.startCount += 1;
		}
		/// <summary>
		/// With isSynchronized the bar stops only when the count reaches zero. For example, two
		/// Starts followed by one Stop(true) leave it running. Without isSynchronized it stops at
		/// once and resets the count.
		/// </summary>
		public void Stop(bool isSynchronized = false)
		{
			this.startCount -= 1;
			if (!isSynchronized || this.startCount <= 0)
            {
				this.startCount = 0;
				this.timer?.Stop();
				this.Invalidate();
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				this.timer?.Dispose();
			base.Dispose(disposing);
		}
		DateTime startTime;
		int startCount;
		double revPerSec = 0.5;
		protected override void OnPaint(PaintEventArgs e)
		{
			var g = e.Graphics;
			using (var backBrush = new SolidBrush(this.BackColor))
				g.FillRectangle(backBrush, e.ClipRectangle);
			if (this.timer != null
				&& this.timer.Enabled)
			{
				var barRect = this.ClientRectangle;
				barRect.Width /= 4;
				var elapsed = DateTime.Now - startTime;
				// At 0.5 rev/s each sweep takes 2 s. For a 200 px width the block is 50 px and
				// travels 300 px, from -50 (hidden on the left) to 250 (hidden on the right). At 1
				// s: 0.5 × 300 - 50 = 100.
				var x = (int)(elapsed.TotalSeconds * this.revPerSec % 1 * (this.ClientRectangle.Width + 2 * barRect.Width)) - barRect.Width;
				barRect.Location = new Point(x, 0);
				using (var foreBrush = new SolidBrush(this.ForeColor))
					g.FillRectangle(foreBrush, barRect);
			}
			// Outlines the control in the designer so it is visible there when idle.
			if (this.DesignMode)
			{
				var rect = e.ClipRectangle;
				rect.Size -= new Size(1, 1);
				using (var pen = new Pen(Color.LightGray))
					g.DrawRectangle(pen, rect);
			}
		}
	}
}
