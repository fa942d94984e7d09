namespace Telvonex.OptimizerCommon.UI.Controls
{
    partial class TwoStateButton
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel ButtonLeft;
        private System.Windows.Forms.PictureBox cornerLeftUpper;
        private System.Windows.Forms.PictureBox cornerLeftLower;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel ButtonRight;
        private System.Windows.Forms.PictureBox cornerRightUpper;
        private System.Windows.Forms.PictureBox cornerRightLower;
        private System.Windows.Forms.TableLayoutPanel contentLeft;
        private System.Windows.Forms.Label textLeft;
        private System.Windows.Forms.TableLayoutPanel contentRight;
        private System.Windows.Forms.PictureBox iconRight;
        private System.Windows.Forms.Label textRight;
        private System.Windows.Forms.TableLayoutPanel iconContainerLeft;
        private System.Windows.Forms.PictureBox iconLeft;
        private System.Windows.Forms.TableLayoutPanel iconContainerRight;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TwoStateButton));
            this.ButtonLeft = new System.Windows.Forms.TableLayoutPanel();
            this.cornerLeftLower = new System.Windows.Forms.PictureBox();
            this.cornerLeftUpper = new System.Windows.Forms.PictureBox();
            this.contentLeft = new System.Windows.Forms.TableLayoutPanel();
            this.textLeft = new System.Windows.Forms.Label();
            this.iconContainerLeft = new System.Windows.Forms.TableLayoutPanel();
            this.iconLeft = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.ButtonRight = new System.Windows.Forms.TableLayoutPanel();
            this.contentRight = new System.Windows.Forms.TableLayoutPanel();
            this.iconContainerRight = new System.Windows.Forms.TableLayoutPanel();
            this.iconRight = new System.Windows.Forms.PictureBox();
            this.textRight = new System.Windows.Forms.Label();
            this.cornerRightUpper = new System.Windows.Forms.PictureBox();
            this.cornerRightLower = new System.Windows.Forms.PictureBox();
            this.ButtonLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cornerLeftLower)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cornerLeftUpper)).BeginInit();
            this.contentLeft.SuspendLayout();
            this.iconContainerLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconLeft)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.ButtonRight.SuspendLayout();
            this.contentRight.SuspendLayout();
            this.iconContainerRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cornerRightUpper)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cornerRightLower)).BeginInit();
            this.SuspendLayout();
            // 
            // ButtonLeft
            // 
            this.ButtonLeft.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.ButtonLeft, "ButtonLeft");
            this.ButtonLeft.Controls.Add(this.cornerLeftLower, 0, 2);
            this.ButtonLeft.Controls.Add(this.cornerLeftUpper, 0, 0);
            this.ButtonLeft.Controls.Add(this.contentLeft, 1, 1);
            this.ButtonLeft.Name = "ButtonLeft";
            // 
            // cornerLeftLower
            // 
            this.cornerLeftLower.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.cornerLeftLower, "cornerLeftLower");
            this.cornerLeftLower.Name = "cornerLeftLower";
            this.cornerLeftLower.TabStop = false;
            // 
            // cornerLeftUpper
            // 
            this.cornerLeftUpper.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.cornerLeftUpper, "cornerLeftUpper");
            this.cornerLeftUpper.Name = "cornerLeftUpper";
            this.cornerLeftUpper.TabStop = false;
            // 
            // contentLeft
            // 
            resources.ApplyResources(this.contentLeft, "contentLeft");
            this.contentLeft.Controls.Add(this.textLeft, 2, 0);
            this.contentLeft.Controls.Add(this.iconContainerLeft, 1, 0);
            this.contentLeft.Name = "contentLeft";
            // 
            // textLeft
            // 
            resources.ApplyResources(this.textLeft, "textLeft");
            this.textLeft.Name = "textLeft";
            // 
            // iconContainerLeft
            // 
            resources.ApplyResources(this.iconContainerLeft, "iconContainerLeft");
            this.iconContainerLeft.Controls.Add(this.iconLeft, 0, 1);
            this.iconContainerLeft.Name = "iconContainerLeft";
            // 
            // iconLeft
            // 
            resources.ApplyResources(this.iconLeft, "iconLeft");
            this.iconLeft.Name = "iconLeft";
            this.iconLeft.TabStop = false;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.BackColor = System.Drawing.Color.RosyBrown;
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.ButtonRight, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.ButtonLeft, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // ButtonRight
            // 
            this.ButtonRight.BackColor = System.Drawing.SystemColors.MenuHighlight;
            resources.ApplyResources(this.ButtonRight, "ButtonRight");
            this.ButtonRight.Controls.Add(this.contentRight, 0, 1);
            this.ButtonRight.Controls.Add(this.cornerRightUpper, 1, 0);
            this.ButtonRight.Controls.Add(this.cornerRightLower, 1, 2);
            this.ButtonRight.Name = "ButtonRight";
            // 
            // contentRight
            // 
            resources.ApplyResources(this.contentRight, "contentRight");
            this.contentRight.Controls.Add(this.iconContainerRight, 1, 0);
            this.contentRight.Controls.Add(this.textRight, 2, 0);
            this.contentRight.Name = "contentRight";
            // 
            // iconContainerRight
            // 
            resources.ApplyResources(this.iconContainerRight, "iconContainerRight");
            this.iconContainerRight.Controls.Add(this.iconRight, 0, 1);
            this.iconContainerRight.Name = "iconContainerRight";
            // 
            // iconRight
            // 
            resources.ApplyResources(this.iconRight, "iconRight");
            this.iconRight.Name = "iconRight";
            this.iconRight.TabStop = false;
            // 
            // textRight
            // 
            resources.ApplyResources(this.textRight, "textRight");
            this.textRight.Name = "textRight";
            // 
            // cornerRightUpper
            // 
            this.cornerRightUpper.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.cornerRightUpper, "cornerRightUpper");
            this.cornerRightUpper.Name = "cornerRightUpper";
            this.cornerRightUpper.TabStop = false;
            // 
            // cornerRightLower
            // 
            this.cornerRightLower.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.cornerRightLower, "cornerRightLower");
            this.cornerRightLower.Name = "cornerRightLower";
            this.cornerRightLower.TabStop = false;
            // 
            // TwoStateButton
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "TwoStateButton";
            this.ButtonLeft.ResumeLayout(false);
            this.ButtonLeft.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cornerLeftLower)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cornerLeftUpper)).EndInit();
            this.contentLeft.ResumeLayout(false);
            this.contentLeft.PerformLayout();
            this.iconContainerLeft.ResumeLayout(false);
            this.iconContainerLeft.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconLeft)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ButtonRight.ResumeLayout(false);
            this.ButtonRight.PerformLayout();
            this.contentRight.ResumeLayout(false);
            this.contentRight.PerformLayout();
            this.iconContainerRight.ResumeLayout(false);
            this.iconContainerRight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cornerRightUpper)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cornerRightLower)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
