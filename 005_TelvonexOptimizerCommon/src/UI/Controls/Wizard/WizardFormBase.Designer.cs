namespace Telvonex.OptimizerCommon.UI.Controls.Wizard
{
    partial class WizardFormBase
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel mainLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel footerLayoutPanel;
        private System.Windows.Forms.Button backBtn;
        private System.Windows.Forms.Button nextBtn;
        private WizardProgress wizardProgress;
        private System.Windows.Forms.TableLayoutPanel progressLayoutPanel;
        private System.Windows.Forms.Panel StepContainer;
        private System.Windows.Forms.TableLayoutPanel FooterBtnLayoutPanel;
        private System.Windows.Forms.Panel FooterTopBorder;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardFormBase));
            this.mainLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.footerLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.FooterBtnLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.nextBtn = new System.Windows.Forms.Button();
            this.backBtn = new System.Windows.Forms.Button();
            this.FooterTopBorder = new System.Windows.Forms.Panel();
            this.progressLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.wizardProgress = new Telvonex.OptimizerCommon.UI.Controls.Wizard.WizardProgress();
            this.StepContainer = new System.Windows.Forms.Panel();
            this.mainLayoutPanel.SuspendLayout();
            this.footerLayoutPanel.SuspendLayout();
            this.FooterBtnLayoutPanel.SuspendLayout();
            this.progressLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainLayoutPanel
            // 
            resources.ApplyResources(this.mainLayoutPanel, "mainLayoutPanel");
            this.mainLayoutPanel.Controls.Add(this.footerLayoutPanel, 0, 2);
            this.mainLayoutPanel.Controls.Add(this.progressLayoutPanel, 0, 0);
            this.mainLayoutPanel.Controls.Add(this.StepContainer, 0, 1);
            this.mainLayoutPanel.Name = "mainLayoutPanel";
            // 
            // footerLayoutPanel
            // 
            resources.ApplyResources(this.footerLayoutPanel, "footerLayoutPanel");
            this.footerLayoutPanel.Controls.Add(this.FooterBtnLayoutPanel, 0, 1);
            this.footerLayoutPanel.Controls.Add(this.FooterTopBorder, 0, 0);
            this.footerLayoutPanel.Name = "footerLayoutPanel";
            // 
            // FooterBtnLayoutPanel
            // 
            resources.ApplyResources(this.FooterBtnLayoutPanel, "FooterBtnLayoutPanel");
            this.FooterBtnLayoutPanel.Controls.Add(this.nextBtn, 2, 0);
            this.FooterBtnLayoutPanel.Controls.Add(this.backBtn, 1, 0);
            this.FooterBtnLayoutPanel.Name = "FooterBtnLayoutPanel";
            // 
            // nextBtn
            // 
            resources.ApplyResources(this.nextBtn, "nextBtn");
            this.nextBtn.Name = "nextBtn";
            this.nextBtn.UseVisualStyleBackColor = true;
            this.nextBtn.Click += new System.EventHandler(this.NextBtn_Click);
            // 
            // backBtn
            // 
            resources.ApplyResources(this.backBtn, "backBtn");
            this.backBtn.Name = "backBtn";
            this.backBtn.UseVisualStyleBackColor = true;
            this.backBtn.Click += new System.EventHandler(this.BackBtn_Click);
            // 
            // FooterTopBorder
            // 
            this.FooterTopBorder.BackColor = System.Drawing.Color.LightGray;
            resources.ApplyResources(this.FooterTopBorder, "FooterTopBorder");
            this.FooterTopBorder.Name = "FooterTopBorder";
            // 
            // progressLayoutPanel
            // 
            resources.ApplyResources(this.progressLayoutPanel, "progressLayoutPanel");
            this.progressLayoutPanel.Controls.Add(this.wizardProgress, 1, 0);
            this.progressLayoutPanel.Name = "progressLayoutPanel";
            // 
            // wizardProgress
            // 
            resources.ApplyResources(this.wizardProgress, "wizardProgress");
            this.wizardProgress.Name = "wizardProgress";
            this.wizardProgress.ShowLabel = false;
            // 
            // StepContainer
            // 
            resources.ApplyResources(this.StepContainer, "StepContainer");
            this.StepContainer.Name = "StepContainer";
            // 
            // WizardFormBase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.mainLayoutPanel);
            this.DoubleBuffered = true;
            this.Name = "WizardFormBase";
            this.mainLayoutPanel.ResumeLayout(false);
            this.mainLayoutPanel.PerformLayout();
            this.footerLayoutPanel.ResumeLayout(false);
            this.footerLayoutPanel.PerformLayout();
            this.FooterBtnLayoutPanel.ResumeLayout(false);
            this.FooterBtnLayoutPanel.PerformLayout();
            this.progressLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
