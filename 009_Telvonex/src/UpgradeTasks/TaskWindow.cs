/*
 * Shows a small borderless, topmost progress window that runs a list of described actions one
 * after another on thread-pool threads, showing each description while it runs. The form's
 * DialogResult carries the outcome: it starts as Abort and becomes OK only if every action returns
 * and no cancel was requested. A cancel button appears after 30 seconds and cancels the token
 * shared with the actions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telvonex.OptimizerCommon.UI.Util;
using Telvonex.OptimizerCommon.UI.Controls;

namespace UpgradeTasks
{
    internal class TaskWindow : Form
    {
        private IContainer components;
        private Label descriptionLabel;
        private Button cancelButton;
        private MarqueeBar marqueeBar;
        private Panel panel1;
        /// <summary>
        /// Shared by all actions; cancelling it only stops actions that observe the token, and
        /// RunActionAsync still reaches Close through its finally.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        public TaskWindow(List<ActionDefinition> actionDefinitionList)
        {
            InitializeComponent();

            marqueeBar.ForeColor = TelvonexColors.Yellow4;
            marqueeBar.Start();

            ShowCancelButtonAsync().ContinueWith((a) => LogTaskError(a));
            // Set before the actions start so an exception or a cancel leaves the failure result
            // in place.
            DialogResult = DialogResult.Abort;
            RunActionAsync(actionDefinitionList, cts.Token).ContinueWith((a) => LogTaskError(a));
        }

        private void LogTaskError(Task task)
        {
            if (task.IsFaulted)
            {
                Trace.WriteLine(task.Exception?.InnerException.Message);
            }
        }

        private async Task RunActionAsync(List<ActionDefinition> actionDefinitionList, CancellationToken ct)
        {
            try
            {
                foreach (var actionDefinition in actionDefinitionList)
                {
                    this.descriptionLabel.Text = actionDefinition.Description;
                    await Task.Run(() => actionDefinition.Action.Invoke(ct));
                }
                if (!ct.IsCancellationRequested)
                {
                    this.DialogResult = DialogResult.OK;
                    this.cancelButton.Visible = false;
                    this.descriptionLabel.Text = "Done";
                    // Short pause so "Done" can be seen before the finally closes the form.
                    await Task.Delay(TimeSpan.FromMilliseconds(500));
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so the remaining actions are skipped; the label text
                // still names the action that failed.
                Trace.WriteLine($"Failed to perform action: {descriptionLabel.Text}\n{ex.Message}\n{ex.StackTrace}");
            }
            finally
            {
                this.Close();
            }
        }

        private async Task ShowCancelButtonAsync()
        {
            await Task.Delay(30000);
            // The actions may already have finished and closed the form within the 30 seconds.
            if (!IsDisposed)
            {
                this.cancelButton.Visible = true;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            cts.Cancel();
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
            this.descriptionLabel = new Label();
            this.cancelButton = new Button();
            this.marqueeBar = new MarqueeBar();
            this.panel1 = new Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Anchor = AnchorStyles.Bottom;
            this.descriptionLabel.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.descriptionLabel.ForeColor = Color.DimGray;
            this.descriptionLabel.Location = new Point(17, 34);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(256, 28);
            this.descriptionLabel.TabIndex = 0;
            this.descriptionLabel.Text = "Doing some task...";
            this.descriptionLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom;
            this.cancelButton.FlatStyle = FlatStyle.Flat;
            this.cancelButton.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cancelButton.ForeColor = Color.DimGray;
            this.cancelButton.Location = new Point(108, 64);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 25);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Visible = false;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // marqueeBar
            // 
            this.marqueeBar.BackColor = Color.WhiteSmoke;
            this.marqueeBar.Dock = DockStyle.Top;
            this.marqueeBar.Location = new Point(0, 0);
            this.marqueeBar.Margin = new Padding(0);
            this.marqueeBar.Name = "marqueeBar";
            this.marqueeBar.Size = new Size(290, 2);
            this.marqueeBar.TabIndex = 2;
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.marqueeBar);
            this.panel1.Controls.Add(this.cancelButton);
            this.panel1.Controls.Add(this.descriptionLabel);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(2, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(290, 97);
            this.panel1.TabIndex = 3;
            // 
            // TaskWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.LightGray;
            this.ClientSize = new Size(294, 101);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "TaskWindow";
            this.Padding = new Padding(2);
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Task Window";
            this.TopMost = true;
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
