/*
 * A flat check box built from a white panel holding a picture box. The picture box shows a tinted
 * check icon when checked and no image when unchecked. Clicking the picture toggles IsChecked and
 * then raises OnCheckChanged. Setting IsChecked from code updates the icon but raises no event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telvonex.OptimizerCommon.UI.Util;
using Telvonex.OptimizerCommon.Util;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    /// <summary>
    /// A flat checkbox that can only be styled in a Windows Forms UI.
    /// </summary>
    internal class FlatCheckBox : UserControl
    {
        private Image checkIcon;
        private bool isChecked;

        private IContainer components;
        private PictureBox pictureBox;
        private Panel panel;

        [Localizable(false)]
        public FlatCheckBox()
        {
            InitializeComponent();

            IsChecked = false;
            // The icon is loaded and tinted once, then reused on every check.
            checkIcon = new OptimizerCommonResource("UI.Controls.Icons")
                .GetImage("Check_32x32")
                .Colorize(TelvonexColors.Grey7);
        }

        public event EventHandler OnCheckChanged;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                UpdateIcon();
            }
        }

        /// <summary>
        /// Resets the colours on every call: a white box inside a control whose own background
        /// shows as the grey border.
        /// </summary>
        private void UpdateIcon()
        {
            pictureBox.BackColor = Color.White;
            panel.BackColor = pictureBox.BackColor;
            BackColor = TelvonexColors.Grey5;

            if (isChecked)
            {
                pictureBox.Image = checkIcon;
            }
            else
            {
                pictureBox.Image = null;
            }
        }

        /// <summary>
        /// The event is raised after the new state is applied, so handlers read the updated
        /// IsChecked.
        /// </summary>
        private void PictureBox_Click(object sender, EventArgs e)
        {
            try
            {
                IsChecked = !IsChecked;
                OnCheckChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exc) { Tracker.Instance.TrackException(exc); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FlatCheckBox));
            this.pictureBox = new PictureBox();
            this.panel = new Panel();
            ((ISupportInitialize)this.pictureBox).BeginInit();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox
            // 
            this.pictureBox.BackColor = Color.White;
            resources.ApplyResources(this.pictureBox, "pictureBox");
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.TabStop = false;
            this.pictureBox.Click += new EventHandler(this.PictureBox_Click);
            // 
            // panel
            // 
            this.panel.BackColor = Color.White;
            this.panel.Controls.Add(this.pictureBox);
            resources.ApplyResources(this.panel, "panel");
            this.panel.Name = "panel";
            // 
            // FlatCheckBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlDark;
            this.Controls.Add(this.panel);
            this.Name = "FlatCheckBox";
            ((ISupportInitialize)this.pictureBox).EndInit();
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
