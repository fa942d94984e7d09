/*
 * The connection setup of the service: the VMS login (server, user, password, domain, basic
 * authentication) and the live connection to the signaling server. Only one is open at a time;
 * it sends what the user enters to the service and shows the service's answer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;

namespace Telvonex.BodyWornCameraManager.Setup
{
    /// <summary>
    /// Modeless window with two independent parts, the VMS login and the signaling server
    /// connection; each button calls the service and shows the outcome in its own label.
    /// </summary>
    public class ConnectionSetupForm : Form
    {
        /// <summary>
        /// The one open form, set by ShowForm and cleared when that form closes; IsShown reports
        /// it.
        /// </summary>
        private static ConnectionSetupForm instance;

        private readonly IServiceControl serviceControl;
        private readonly TextBox serverAddressTextBox = new TextBox();
        private readonly TextBox userNameTextBox = new TextBox();
        private readonly TextBox passwordTextBox = new TextBox();
        private readonly TextBox domainTextBox = new TextBox();
        private readonly CheckBox basicAuthenticationCheckBox = new CheckBox();
        private readonly Button loginButton = new Button();
        private readonly Label loginResultLabel = new Label();
        private readonly TextBox signalingServerAddressTextBox = new TextBox();
        private readonly TextBox signalingUserNameTextBox = new TextBox();
        private readonly TextBox signalingPasswordTextBox = new TextBox();
        private readonly Button connectButton = new Button();
        private readonly Button disconnectButton = new Button();
        private readonly Label connectResultLabel = new Label();

        /// <summary>
        /// Lays out both group boxes, then fills the fields from the service's current connection
        /// info and shows its connection state; both password boxes start empty.
        /// </summary>
        public ConnectionSetupForm(IServiceControl serviceControl)
        {
            this.serviceControl = serviceControl;
            this.SuspendLayout();

            // Field rows sit 26 pixels apart (22, 48, 74, 100) inside each group box, with the
            // button row below them.
            var vmsGroupBox = new GroupBox { Location = new Point(12, 12), Size = new Size(376, 186), Text = "VMS connection" };
            AddField(vmsGroupBox, "Server address:", this.serverAddressTextBox, 22);
            AddField(vmsGroupBox, "User name:", this.userNameTextBox, 48);
            AddField(vmsGroupBox, "Password:", this.passwordTextBox, 74);
            AddField(vmsGroupBox, "Domain:", this.domainTextBox, 100);
            // Passwords are masked with the system password character.
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.basicAuthenticationCheckBox.Location = new Point(120, 124);
            this.basicAuthenticationCheckBox.Size = new Size(240, 20);
            this.basicAuthenticationCheckBox.Text = "Basic authentication";
            this.loginButton.Location = new Point(10, 152);
            this.loginButton.Size = new Size(75, 23);
            this.loginButton.Text = "Log in";
            this.loginButton.Click += this.LoginButton_Click;
            this.loginResultLabel.Location = new Point(92, 156);
            this.loginResultLabel.Size = new Size(276, 20);
            vmsGroupBox.Controls.AddRange(new Control[] { this.basicAuthenticationCheckBox, this.loginButton, this.loginResultLabel });

            var liveGroupBox = new GroupBox { Location = new Point(12, 206), Size = new Size(376, 134), Text = "Live connection (signaling server)" };
            AddField(liveGroupBox, "Server address:", this.signalingServerAddressTextBox, 22);
            AddField(liveGroupBox, "User name:", this.signalingUserNameTextBox, 48);
            AddField(liveGroupBox, "Password:", this.signalingPasswordTextBox, 74);
            this.signalingPasswordTextBox.UseSystemPasswordChar = true;
            this.connectButton.Location = new Point(10, 100);
            this.connectButton.Size = new Size(75, 23);
            this.connectButton.Text = "Connect";
            this.connectButton.Click += this.ConnectButton_Click;
            this.disconnectButton.Location = new Point(91, 100);
            this.disconnectButton.Size = new Size(75, 23);
            this.disconnectButton.Text = "Disconnect";
            this.disconnectButton.Click += this.DisconnectButton_Click;
            this.connectResultLabel.Location = new Point(172, 104);
            this.connectResultLabel.Size = new Size(196, 20);
            liveGroupBox.Controls.AddRange(new Control[] { this.connectButton, this.disconnectButton, this.connectResultLabel });

            this.ClientSize = new Size(400, 352);
            this.Controls.Add(vmsGroupBox);
            this.Controls.Add(liveGroupBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ConnectionSetupForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Connection setup - " + Constants.ProductName;
            this.ResumeLayout(false);

            // Only an XProtectConnectionInfo fills the VMS fields; null or any other type leaves
            // them empty.
            if (serviceControl.VmsConnectionInfo is XProtectConnectionInfo vms)
            {
                this.serverAddressTextBox.Text = vms.ServerAddress;
                this.userNameTextBox.Text = vms.UserName;
                this.domainTextBox.Text = vms.Domain;
                this.basicAuthenticationCheckBox.Checked = vms.BasicAuthentication;
            }

            // No info leaves the signaling fields empty; only address and user name are copied,
            // not the password.
            var signaling = serviceControl.SignalingServerConnectionInfo;
            if (signaling != null)
            {
                this.signalingServerAddressTextBox.Text = signaling.ServerAddress;
                this.signalingUserNameTextBox.Text = signaling.UserName;
            }

            this.ShowConnectionState();
        }

        /// <summary>
        /// Tells whether the form is open.
        /// </summary>
        public static bool IsShown => instance != null;

        /// <summary>
        /// Opens the form, or brings the open one to the front.
        /// </summary>
        public static void ShowForm(IServiceControl serviceControl)
        {
            // A new form is built only when none is open; Show returns at once because the form is
            // modeless.
            if (instance == null)
            {
                instance = new ConnectionSetupForm(serviceControl);
                // Clearing the field on close makes the next ShowForm build a fresh form instead
                // of reusing the closed one.
                instance.FormClosed += (sender, e) => instance = null;
                instance.Show();
            }

            // Activate brings either the new or the already open form to the front.
            instance.Activate();
        }

        /// <summary>
        /// Adds a label at x 10 and places the text box at x 120 on the same row; the label sits 3
        /// pixels lower, e.g. top 22 puts it at 25, to line up with the box's text.
        /// </summary>
        private static void AddField(Control parent, string label, TextBox textBox, int top)
        {
            parent.Controls.Add(new Label { Location = new Point(10, top + 3), Size = new Size(105, 20), Text = label });
            textBox.Location = new Point(120, top);
            textBox.Size = new Size(246, 20);
            parent.Controls.Add(textBox);
        }

        /// <summary>
        /// Both labels show the service's own connection flags rather than the last button result.
        /// </summary>
        private void ShowConnectionState()
        {
            this.loginResultLabel.Text = this.serviceControl.IsVmsConnected ? "Connected" : "Not connected";
            this.connectResultLabel.Text = this.serviceControl.IsSignalingServerConnected ? "Connected" : "Not connected";
        }

        /// <summary>
        /// Sends the typed VMS credentials to the service and shows Connected only for
        /// LoginResult.Success; any other result shows its name after Login failed.
        /// </summary>
        private void LoginButton_Click(object sender, EventArgs e)
        {
            var connectionInfo = new XProtectConnectionInfo(this.serverAddressTextBox.Text, this.userNameTextBox.Text,
                this.passwordTextBox.Text, this.domainTextBox.Text, this.basicAuthenticationCheckBox.Checked);
            var loginInfo = this.serviceControl.Login(connectionInfo);
            this.loginResultLabel.Text = loginInfo.Result == LoginResult.Success ? "Connected" : "Login failed: " + loginInfo.Result;
        }

        private void ConnectButton_Click(object sender, EventArgs e)
        {
            // The trusted certificate key comes from the service's current signaling info, so a
            // key accepted before is sent again; it is null when there is no such info.
            var connectionInfo = new NetworkDeviceConnectionInfo(true, this.signalingServerAddressTextBox.Text,
                this.signalingUserNameTextBox.Text, this.signalingPasswordTextBox.Text,
                this.serviceControl.SignalingServerConnectionInfo?.TrustedCertificatePublicKey);
            // The call returns its result directly, so the form does not respond until the service
            // answers.
            var loginInfo = this.serviceControl.ConnectSignalingServer(connectionInfo);

            // The service answers an unknown certificate with its subject and public key; the user
            // decides whether to trust it, and the connection is tried again with that key.
            if (loginInfo.Result == LoginResult.UntrustedCertificate && loginInfo.CertificateInfo != null &&
                MessageBox.Show(this, "Trust this certificate?\n\n" + loginInfo.CertificateInfo, this.Text,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // Same address, user and password, now with the public key of the certificate the
                // user accepted.
                connectionInfo = new NetworkDeviceConnectionInfo(true, connectionInfo.ServerAddress, connectionInfo.UserName,
                    connectionInfo.Password, loginInfo.CertificateInfo.PublicKeyString);
                // This second result replaces the first and is the one shown.
                loginInfo = this.serviceControl.ConnectSignalingServer(connectionInfo);
            }

            // Declining the certificate, or receiving none, keeps the first result, shown e.g. as
            // Failed: UntrustedCertificate.
            this.connectResultLabel.Text = loginInfo.Result == LoginResult.Success ? "Connected" : "Failed: " + loginInfo.Result;
        }

        /// <summary>
        /// Disconnects the signaling server, then refreshes both labels from the service's state,
        /// not just the live one.
        /// </summary>
        private void DisconnectButton_Click(object sender, EventArgs e)
        {
            this.serviceControl.DisconnectSignalingServer();
            this.ShowConnectionState();
        }
    }
}
