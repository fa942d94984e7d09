/*
 * Provides a themed checkbox made of a border panel, a background panel holding a check icon, and
 * a label. The isChecked flag drives UpdateColors, which runs on every state or theme change.
 * Every part of the control is wired to one click handler, which flips the state and raises
 * CheckedChanged; setting Checked in code repaints without raising the event.
 */
using Telvonex.OptimizerCommon.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    /// <summary>
    /// A checkbox in XProtect-style.
    /// </summary>
    public partial class XProtectCheckBox : UserControl, ISupportTheme
    {
        private Image checkIcon;
        private Theme theme = new Theme();
        private bool isChecked;

        [Localizable(false)]
        public XProtectCheckBox()
        {
            InitializeComponent();
            checkIcon = new OptimizerCommonResource("UI.Controls.Icons").GetImage("XProtectCheck");
            icon.Image = checkIcon;
            Checked = false;
            UpdateColors();
        }

        public event EventHandler CheckedChanged;

        public bool Checked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                UpdateColors();
            }
        }

        [Browsable(true)]
        public override string Text
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public void ApplyTheme(Theme theme)
        {
            // The new theme is kept for all later repaints, not only this one.
            this.theme = theme;
            UpdateColors();
        }

        private void UpdateColors()
        {
            label.ForeColor = theme.ForeColor;
            // The checked state uses a fixed light-blue fill and blue border whatever the theme;
            // the unchecked state uses the theme's background with a grey border.
            backgroundPanel.BackColor = Checked ? Color.FromArgb(181, 215, 243) : theme.BackColor;
            borderPanel.BackColor = Checked ? Color.FromArgb(0, 120, 215) : Color.FromArgb(127, 127, 127);
            // The icon copies the fill behind it so it blends in, and it is hidden completely when
            // unchecked.
            icon.BackColor = backgroundPanel.BackColor;
            icon.Visible = Checked;
        }

        private void XProtectCheckbox_Click(object sender, System.EventArgs e)
        {
            try
            {
                Checked = !Checked;
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // Exceptions from toggling or from CheckedChanged subscribers are reported and not
                // rethrown.
                Tracker.Instance.TrackException(ex);
            }
        }
    }
}
