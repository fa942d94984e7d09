/*
 * Shows the caption and the description of the error the service reports.
 */
using System.Drawing;
using System.Windows.Forms;
using Telvonex.BodyWornCamera;

namespace Telvonex.BodyWornCameraManager.Forms
{
    /// <summary>
    /// Fixed-size, topmost dialog showing an error's caption above its description, titled with the
    /// product name.
    /// </summary>
    public class ErrorInfoForm : Form
    {
        private readonly Label captionLabel;
        private readonly TextBox descriptionTextBox;
        private readonly Button okButton;

        /// <summary>
        /// A null caption or description just leaves its control empty.
        /// </summary>
        public ErrorInfoForm(string caption, string description)
        {
            this.captionLabel = new Label();
            this.descriptionTextBox = new TextBox();
            this.okButton = new Button();
            // Layout is batched between SuspendLayout and ResumeLayout(false).
            this.SuspendLayout();

            this.captionLabel.Font = new Font(this.Font, FontStyle.Bold);
            this.captionLabel.Location = new Point(12, 12);
            this.captionLabel.Name = "captionLabel";
            this.captionLabel.Size = new Size(376, 20);
            this.captionLabel.Text = caption;

            // The description box is multi-line, read-only and vertically scrolled, so long text
            // can be read and selected but not edited.
            this.descriptionTextBox.Location = new Point(12, 38);
            this.descriptionTextBox.Multiline = true;
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.ReadOnly = true;
            this.descriptionTextBox.ScrollBars = ScrollBars.Vertical;
            this.descriptionTextBox.Size = new Size(376, 110);
            this.descriptionTextBox.Text = description;

            // DialogResult.OK on the button closes the form when it is shown modally; AcceptButton
            // makes Enter do the same.
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(313, 158);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";

            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(400, 193);
            this.Controls.Add(this.captionLabel);
            this.Controls.Add(this.descriptionTextBox);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorInfoForm";
            this.ShowInTaskbar = false;
            // Manual placement uses the form's Location, left unset here, and the form is kept out
            // of the taskbar.
            this.StartPosition = FormStartPosition.Manual;
            this.Text = Constants.ProductName;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
