/*
 * Shows the product name, the version and the company of this program.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Telvonex.BodyWornCamera;

namespace Telvonex.BodyWornCameraManager.Forms
{
    /// <summary>
    /// Fixed-size, topmost About dialog; its OK button carries DialogResult.OK, which closes the
    /// form when it is shown modally.
    /// </summary>
    public class AboutBox : Form
    {
        private readonly Label productLabel;
        private readonly Label versionLabel;
        private readonly Label companyLabel;
        private readonly Button okButton;

        public AboutBox()
        {
            // The executing assembly is the one holding this class, so version and company come
            // from its metadata.
            var assembly = Assembly.GetExecutingAssembly();
            this.productLabel = new Label();
            this.versionLabel = new Label();
            this.companyLabel = new Label();
            this.okButton = new Button();
            // Layout is suspended while the controls are set up and resumed with false at the end,
            // which skips an immediate layout pass.
            this.SuspendLayout();

            // Bold variant of the form's own font.
            this.productLabel.Font = new Font(this.Font, FontStyle.Bold);
            this.productLabel.Location = new Point(12, 12);
            this.productLabel.Name = "productLabel";
            this.productLabel.Size = new Size(316, 20);
            this.productLabel.Text = Constants.ProductName;

            this.versionLabel.Location = new Point(12, 38);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new Size(316, 20);
            this.versionLabel.Text = "Version " + assembly.GetName().Version;

            this.companyLabel.Location = new Point(12, 62);
            this.companyLabel.Name = "companyLabel";
            this.companyLabel.Size = new Size(316, 20);
            // Without an AssemblyCompany attribute this is null and the label stays empty.
            this.companyLabel.Text = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;

            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(253, 92);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";

            // Enter activates OK.
            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(340, 127);
            this.Controls.Add(this.productLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.companyLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            // Manual placement uses the form's Location, which this constructor does not set.
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "About";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
