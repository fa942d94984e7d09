using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Telvonex.OptimizerCommon.UI.Util;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    /// <summary>
    /// Split button with dropdown menu on the right or context menu for the entire button. Note that if no option 
    /// is given, the split button functions as a regular button. The button makes use of a context menu where the 
    /// clicking of the mouse Icon is the same as clicking the split button itself. To add a menu use the AddMenuOption 
    /// funcion.
    /// </summary>
    public class SplitButton : Button
    {
        private const int ButtonIconWidth = 18;

        private IContainer components = null;   // Required designer variable.

        /// <summary>
        /// Default constructor
        /// </summary>
        public SplitButton()
        {
            // Initialize Dropdown menu
            this.ContextMenuStrip = new ContextMenuStrip { ShowImageMargin = false, Renderer = ThemeToolStripRenderer.Create() };

            // Dynamically set padding to fit the icon on the right side of the button
            Padding = new Padding(Padding.Left, Padding.Top, Padding.Right + 16, Padding.Bottom);

            // Widen width of the button to fit the icon
            // Note: this is how the width behaved in the old design, wierd magic numbers bellow
            Size = new Size(Width + 10, Height);

            // Fix position of the text to the left in case of a gaint button
            TextAlign = ContentAlignment.MiddleLeft;
        }

        /// <summary>
        /// Force the button to use the dropdown menu instead of use the context menu for the entire button. With the toolstrip enabled we also
        /// disable the on hover line indicating the split button
        /// </summary>
        public bool ForceToolStrip { get; set; }

        /// <summary>
        /// Force the button to show the dropdown icon. Only to be used if there are no toolstrip menu's
        /// </summary>
        public bool ForceIcon { get; set; }

        public void AddMenuOption(string title, EventHandler onClickEvent, object obj = null)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(title, null, onClickEvent) { Tag = obj };
            ContextMenuStrip.Items.Add(item);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (ContextMenuStrip != null && ContextMenuStrip.Items.Count > 0 && e.Button == MouseButtons.Left)
            {
                //Rectangle that represents the icon, we invented the numbers by doing arithmatic at different window dpi settings
                Rectangle iconRectangle = new Rectangle(new Point(ClientRectangle.Width - ButtonIconWidth, 0), new Size(ButtonIconWidth, ClientRectangle.Height));

                if (iconRectangle.Contains(e.Location) || (ForceToolStrip && ContextMenuStrip.Items.Count > 0))
                {
                    ContextMenuStrip.Show(this, new Point(0, ClientRectangle.Height), ToolStripDropDownDirection.BelowRight);
                }
                else
                {
                    OnClick(e);
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                OnClick(e);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            //Draw icon only if it is a split button
            if ((ContextMenuStrip != null && ContextMenuStrip.Items.Count > 0) || ForceIcon)
            {
                //Use the text color, or a dimmed color when the button is disabled
                Color iconColor = Enabled ? ForeColor : SystemColors.ControlDark;

                //Color of the separator line
                Color lightIconColor = TelvonexColors.Grey5;

                using (Brush iconBrush = new SolidBrush(iconColor))
                {
                    //Each button has an icon spot rectangle
                    int rectangleStartX = ClientRectangle.Width - 13;
                    int rectangleStartY = ClientRectangle.Height / 2 - 1;
                    Point[] iconArray = new Point[] {
                        new Point(rectangleStartX, rectangleStartY),
                        new Point(rectangleStartX + 7, rectangleStartY),
                        new Point(rectangleStartX + 3, rectangleStartY + 4) };

                    //Draw icon in rectangle
                    e.Graphics.FillPolygon(iconBrush, iconArray);
                }

                if (ForceToolStrip == false)
                {
                    using (Brush lightIconBrush = new SolidBrush(lightIconColor))
                    {
                        //Each button has an "icon spot" rectangle
                        Rectangle lightBackground = new Rectangle(new Point(ClientRectangle.Width - ButtonIconWidth - 1, 1), new Size(1, ClientRectangle.Height - 2));
                        
                        e.Graphics.FillRectangle(lightIconBrush, lightBackground);
                    }
                }
            }
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplitButton));
            SuspendLayout();
            // 
            // SplitButton
            // 
            resources.ApplyResources(this, "$this");
            ResumeLayout(false);
        }

        #endregion
    }
}
