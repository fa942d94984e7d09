/*
 * The strip above a wizard's steps: one bar per step, the steps up to the active one in blue and
 * the rest in grey, optionally with "active/count" written after the bars.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telvonex.OptimizerCommon.UI.Util;

namespace Telvonex.OptimizerCommon.UI.Controls.Wizard
{
    public class WizardProgress : Control
    {
        private const int Gap = 4;
        private const int LabelWidth = 40;
        private List<WizardStep> steps = new List<WizardStep>();

        public WizardProgress()
        {
            DoubleBuffered = true;
        }

        public bool ShowLabel { get; set; } = true;

        /// <summary>Number of the active step, counted from 1; 0 while no step is active.</summary>
        public int ActiveStepNumber { get; private set; }

        public void Init(List<WizardStep> wizardSteps)
        {
            steps = wizardSteps.Where(s => s != null).ToList();
            SetProgress();
        }

        public void SetProgress()
        {
            ActiveStepNumber = steps.FindIndex(s => s.IsActive) + 1;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (steps.Count == 0)
            {
                return;
            }

            var width = ShowLabel ? Width - LabelWidth : Width;
            var barWidth = (width - (Gap * (steps.Count - 1))) / steps.Count;
            for (int i = 0; i < steps.Count; i++)
            {
                using (var brush = new SolidBrush(i < ActiveStepNumber ? TelvonexColors.Blue4 : TelvonexColors.Grey3))
                {
                    e.Graphics.FillRectangle(brush, i * (barWidth + Gap), (Height / 2) - 2, barWidth, 4);
                }
            }

            if (ShowLabel)
            {
                TextRenderer.DrawText(e.Graphics, $"{ActiveStepNumber}/{steps.Count}", Font, new Rectangle(width, 0, LabelWidth, Height), ForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
            }
        }
    }
}
