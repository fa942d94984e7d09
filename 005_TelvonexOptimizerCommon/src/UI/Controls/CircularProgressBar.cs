/*
 * Shows done, error and remaining counts as three slices of a doughnut chart, with an optional
 * "done/max" label in the middle. The constructor builds a three-row table keyed by type name.
 * UpdateProgress writes the counts into that table and rebinds the chart. The chart is bound to
 * the table only in the Load handler, which also sets the slice colors and ring thickness. Updates
 * made before the control loads therefore reach the table but are drawn only once Load has bound
 * it.
 */
using Telvonex.OptimizerCommon.UI.Util;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    /// <summary>
    /// A customizable UI component that contains the circular progress bar. This members display use of resources, operation status or any other use case required.
    /// </summary>
    public class CircularProgressBar : UserControl
    {
        /// <summary>
        /// Rows are Done, Error and Uninitialized in that order, matching the order of the three
        /// default palette colors set in Load.
        /// </summary>
        private DataTable progressTable;
        private IContainer components = null;
        private Chart progressCircle;
        private Label progressText;

        /// <summary>
        /// Appended to the series custom properties as DoughnutRadius during Load, so changing it
        /// after Load has no effect.
        /// </summary>
        public int Thickness { get; set; } = 90;

        /// <summary>
        /// Create a new instance of a circularProgressBar with default values.
        /// </summary> 
        [Localizable(false)]
        public CircularProgressBar()
        {
            InitializeComponent();
            progressTable = new DataTable();
            var typeColumn = new DataColumn("Type", typeof(string));
            progressTable.Columns.Add(typeColumn);
            // The primary key on Type is what lets UpdateProgress find rows by name with
            // Rows.Find.
            progressTable.PrimaryKey = new DataColumn[] { typeColumn };
            progressTable.Columns.Add("Value", typeof(double));
            progressTable.Rows.Add("Done", 0);
            progressTable.Rows.Add("Error", 0);
            progressTable.Rows.Add("Uninitialized", 0);
            progressText.Visible = false;
            // With max 0 this shows "-/-" and a ring made of a single remaining unit.
            UpdateProgress(0, 0, 0);
        }

        /// <summary>
        /// Setting to show the progressbar as a value or as an circle.
        /// </summary>
        public bool DisplayText { set => progressText.Visible = value; }

        /// <summary>
        /// Setting to customize the coloring of the progress ring.
        /// </summary>
        public Color[] Palette { get => this.progressCircle.PaletteCustomColors; set => this.progressCircle.PaletteCustomColors = value; }

        /// <summary>
        /// Sets the color of the progress text.
        /// </summary>
        public void SetTextColor(Color color)
        {
            this.progressText.ForeColor = color;
        }

        /// <summary>
        /// Updates the chart to display the updated done, error or uninitialized.
        /// </summary>
        /// <param name="done"></param>
        /// <param name="error"></param>
        /// <param name="max"></param>
        [Localizable(false)]
        public void UpdateProgress(int done, int error, int max)
        {
            // When max is 0 or less, the label shows "-/-" and max becomes 1 so the ring still has
            // a full remaining slice; (0, 0, 0) stores Done 0, Error 0, Uninitialized 1.
            if (max > 0)
            {
                this.progressText.Text = string.Format("{0}/{1}", done, max);
            }
            else
            {
                this.progressText.Text = "-/-";
                max = 1;
            }

            this.progressTable.Rows.Find("Done")["Value"] = done;
            this.progressTable.Rows.Find("Error")["Value"] = error;
            // Remaining is max minus done and error; (3, 1, 10) gives 6, for slices of 3, 1 and 6
            // out of 10.
            this.progressTable.Rows.Find("Uninitialized")["Value"] = max - (done + error);
            this.progressCircle.DataBind();
        }

        /// <summary>
        /// Controls the Looks of the circularProgressBar. Updates the charts,
        /// sets customcolors for the chart using the properties which can be
        /// accessed through the designer. 
        /// <list type="table">
        /// <item>
        /// <term>doneColor</term>
        /// <description>color corresponding to Done progress.</description>
        ///</item>
        /// <item>
        /// <term>uninitializedColor</term>
        /// <description>color corresponding to Uninitialized progress.</description>
        ///</item>
        ///     <item>
        /// <term>errorColor</term>
        /// <description>color corresponding to Error progress.</description>
        ///</item>
        /// </list>
        /// </summary>
        [Localizable(false)]
        public void CircularProgressBar_Load(Object sender, EventArgs args)
        {
            try
            {
                // Palette None makes the chart use PaletteCustomColors, so the colors set below
                // take effect.
                this.progressCircle.Palette = ChartColorPalette.None;
                // Only an empty palette is replaced by the green, red and grey defaults, one per
                // row; a palette set before Load is kept.
                if (this.Palette.Length == 0)
                {
                    this.Palette = new Color[] { TelvonexColors.Green,
                        TelvonexColors.Red, TelvonexColors.Grey2 };
                }

                // These names must match the table's columns, Type and Value; the names set in
                // InitializeComponent are not columns of the table.
                this.progressCircle.Series[0].XValueMember = "Type";
                this.progressCircle.Series[0].YValueMembers = "Value";
                // Added with a leading comma after the start angle and label settings already set
                // in InitializeComponent.
                this.progressCircle.Series[0].CustomProperties += string.Format(",DoughnutRadius={0}", this.Thickness);
                this.progressCircle.DataSource = progressTable;
                this.progressCircle.DataBind();
            }
            catch (Exception ex)
            {
                // Any setup failure is tracked and swallowed so loading the control still
                // completes.
                Tracker.Instance.TrackException(ex);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            ChartArea chartArea1 = new ChartArea();
            Series series1 = new Series();
            this.progressCircle = new Chart();
            this.progressText = new Label();
            ((ISupportInitialize)(this.progressCircle)).BeginInit();
            this.SuspendLayout();
            // 
            // progressCircle
            // 
            chartArea1.AxisX.TitleForeColor = Color.DimGray;
            chartArea1.AxisY.TitleForeColor = Color.Maroon;
            chartArea1.Name = "ChartArea1";
            this.progressCircle.ChartAreas.Add(chartArea1);
            this.progressCircle.Dock = DockStyle.Fill;
            this.progressCircle.Location = new Point(0, 0);
            this.progressCircle.Name = "progressCircle";
            series1.ChartArea = "ChartArea1";
            series1.ChartType = SeriesChartType.Doughnut;
            series1.CustomProperties = "PieStartAngle=270, PieLabelStyle=Disabled";
            series1.IsVisibleInLegend = false;
            series1.Name = "progressData";
            series1.XValueMember = "progressType";
            series1.XValueType = ChartValueType.String;
            series1.YValueMembers = "progressValue";
            series1.YValueType = ChartValueType.Double;
            this.progressCircle.Series.Add(series1);
            this.progressCircle.Size = new Size(150, 150);
            this.progressCircle.TabIndex = 0;
            this.progressCircle.Text = "chart1";
            // 
            // progressText
            // 
            this.progressText.Anchor = AnchorStyles.None;
            this.progressText.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.progressText.Location = new Point(51, 64);
            this.progressText.Margin = new Padding(0);
            this.progressText.Name = "progressText";
            this.progressText.Size = new Size(48, 23);
            this.progressText.TabIndex = 1;
            this.progressText.Text = "999/999";
            this.progressText.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // CircularProgressBar
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.progressText);
            this.Controls.Add(this.progressCircle);
            this.Name = "CircularProgressBar";
            this.Load += new EventHandler(this.CircularProgressBar_Load);
            ((ISupportInitialize)(this.progressCircle)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
