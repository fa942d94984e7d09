using System.ComponentModel;
using System.Resources;

namespace Telvonex.OptimizerCommon.UI
{
    partial class DateTimeRangePickerControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                dateTimeRangePicker.Apply -= DateTimeRangePicker_Apply;
                dateTimeRangePicker.Cancel -= DateTimeRangePicker_Cancel;

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DateTimeRangePickerControl));
            elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            dateTimeRangePicker = new UI.Wpf.Controls.Time.DateTimeRangePicker();
            SuspendLayout();
            // 
            // elementHost1
            // 
            resources.ApplyResources(elementHost1, "elementHost1");
            elementHost1.BackColor = System.Drawing.Color.Transparent;
            elementHost1.BackColorTransparent = true;
            elementHost1.Name = "elementHost1";
            elementHost1.Child = dateTimeRangePicker;
            // 
            // DateTimeRangePickerControl
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.Transparent;
            Controls.Add(elementHost1);
            DoubleBuffered = true;
            Name = "DateTimeRangePickerControl";
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private UI.Wpf.Controls.Time.DateTimeRangePicker dateTimeRangePicker;
    }
}
