/*
 * Runs as a hidden tray application that watches a Windows service and mirrors its state in the
 * notification icon, its tooltip and balloon tips, and the icon's context menu. The constructor
 * claims a single-instance mutex and starts a timer whose first tick comes almost at once and
 * later ticks every 5 seconds; each tick checks install and running state through ServiceManager
 * and, while the service runs, reads its ServiceState over an IPC proxy held in serviceControl.
 * Every state goes through SetServiceState, which touches the UI only when the state differs from
 * lastServiceState. Start, stop and restart launch an elevated helper process, show a transitional
 * state that makes the timer skip its work, and reconnect 3 seconds after the helper exits.
 * serviceControl is set to null whenever the connection may be stale, so the next tick or
 * InitServiceControl call builds a new one.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Telvonex.ApplicationTracking;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service;
using Telvonex.BodyWornCameraManager.Diagnostics;
using Telvonex.BodyWornCameraManager.Forms;
using Telvonex.BodyWornCameraManager.Properties;
using Telvonex.BodyWornCameraManager.Setup;
using Telvonex.BodyWornCameraManager.Settings;
using Telvonex.BodyWornCameraManager.Util;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Util;
using Telvonex.OptimizerCommon.Util.Service;
using Timer = System.Windows.Forms.Timer;

namespace Telvonex.BodyWornCameraManager
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Named system mutex shared by all instances; the constructor tests it with a zero timeout
        /// to detect a second running copy.
        /// </summary>
        private static readonly Mutex appMutex = new Mutex(true, "{E800127C-4449-4A2F-961F-5E974E31570A}");

        private readonly ServiceManager serviceManager;
        private readonly ServiceControlIpcCommunicator ipcCommunicator;
        /// <summary>
        /// IPC proxy to the running service; null means not connected, which makes the next timer
        /// tick call InitServiceControl to connect again.
        /// </summary>
        private IServiceControl serviceControl;
        private Timer serviceConnectionMonitorTimer;
        private bool allowVisible;
        private bool allowClose;
        /// <summary>
        /// Balloon text of the previous update, used to avoid repeating the same balloon on each
        /// poll and to know when one has to be dismissed.
        /// </summary>
        private string lastBalloonTipText;
        /// <summary>
        /// Baseline that SetServiceState compares each new state against; it also decides whether
        /// the timer skips a tick and what ShowErrorInfo displays.
        /// </summary>
        private ServiceState lastServiceState = new ServiceState(default(ServiceStatus));
        /// <summary>
        /// Font owned by this form and assigned to the setup menu item; SetSetupMenuFontStyle
        /// replaces it and disposes the previous one.
        /// </summary>
        private Font setupMenuFont;

        public MainForm()
        {
            // With a zero timeout WaitOne returns false at once when another process holds the
            // mutex, so the second copy shows a message and exits with code 0 before any UI is
            // built.
            if (!appMutex.WaitOne(TimeSpan.Zero, true))
            {
                MessageBox.Show(string.Format(Resources.ApplicationAlreadyRunning, Constants.ProductName),
                    Constants.ProductName);
                Environment.Exit(0);
            }

            InitializeComponent();

            this.ipcCommunicator = new ServiceControlIpcCommunicator();

            this.serviceManager = new ServiceManager(Constants.ServiceName);
            this.SetServiceState(new ServiceState(default(ServiceStatus)));
            this.serviceConnectionMonitorTimer = new Timer();
            // A 1 ms interval makes the first poll run as soon as the message loop starts; the
            // first tick raises the interval to 5000.
            this.serviceConnectionMonitorTimer.Interval = 1;
            this.serviceConnectionMonitorTimer.Tick += this.ServiceConnectionMonitorTimer_Tick;
            this.serviceConnectionMonitorTimer.Start();

            new SystemSettingsService().Load();
            // OnSaved is a static event on SettingsDialog, so saving the dialog reaches this form
            // without a reference to it.
            SettingsDialog.OnSaved += this.SettingsDialog_OnSaved;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
                // The service manager is released only on the disposing path, together with the
                // designer components.
                this.serviceManager.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Keeps the form invisible while allowVisible is false but still creates its window
        /// handle, which InvokeRequired and BeginInvoke in ElevatedProcess_OnExit need to marshal
        /// calls onto the UI thread.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (value && !this.allowVisible)
            {
                value = false;

                if (!IsHandleCreated)
                {
                    this.CreateHandle();
                }
            }

            base.SetVisibleCore(value);
        }

        private void SetServiceState(ServiceState state)
        {
            // Repeated polls that return an equal state do nothing, so the icon, tooltip, balloon
            // and menu change only on real transitions.
            if (!state.Equals(this.lastServiceState))
            {
                Log.Debug("Service status: " + state);
                this.UpdateNotificationIcon(state);
                this.UpdateContextMenu(state);
                this.lastServiceState = state;
            }
        }

        /// <summary>
        /// Picks the tray image and tooltip for each status; a balloon is set only for NotReady,
        /// when the connection setup form is not open, and for Failed, unless the state suppresses
        /// notification.
        /// </summary>
        private void UpdateNotificationIcon(ServiceState state)
        {
            string toolTipText;
            string balloonTipText = string.Empty;

            switch (state.ServiceStatus)
            {
                case ServiceStatus.Stopped:
                    this.UpdateNotificationIcon(Resources.ServiceStopped);
                    toolTipText = string.Format(Resources.TooltipServiceNotRunning, Constants.ProductName);
                    break;
                case ServiceStatus.NotInstalled:
                    this.UpdateNotificationIcon(Resources.ServiceStopped);
                    toolTipText = string.Format(Resources.TooltipServiceNotRunning, Constants.ProductName);
                    break;
                case ServiceStatus.Error:
                    this.UpdateNotificationIcon(Resources.ServiceStopped);
                    toolTipText = string.Format(Resources.TooltipCommunicationErrors, Constants.ProductName);
                    break;
                case ServiceStatus.Starting:
                    this.UpdateNotificationIcon(Resources.ServiceInitializing);
                    toolTipText = string.Format(Resources.TooltipServiceStarting, Constants.ProductName);
                    break;
                case ServiceStatus.Stopping:
                    this.UpdateNotificationIcon(Resources.ServiceInitializing);
                    toolTipText = string.Format(Resources.TooltipServiceStopping, Constants.ProductName);
                    break;
                case ServiceStatus.Restarting:
                    this.UpdateNotificationIcon(Resources.ServiceInitializing);
                    toolTipText = string.Format(Resources.TooltipServiceRestarting, Constants.ProductName);
                    break;
                case ServiceStatus.Initializing:
                    this.UpdateNotificationIcon(Resources.ServiceInitializing);
                    toolTipText = string.Format(Resources.TooltipServiceInitializing, Constants.ProductName);
                    break;
                case ServiceStatus.NotReady:
                    this.UpdateNotificationIcon(Resources.ServiceInitializing);
                    toolTipText = string.Format(Resources.TooltipServiceNotReady, Constants.ProductName);
                    if (!ConnectionSetupForm.IsShown)
                    {
                        balloonTipText = Resources.BalloonTipConnectionSetup;
                    }
                    break;
                case ServiceStatus.Failed:
                    if (state.IsTransferring)
                    {
                        this.UpdateNotificationIcon(Resources.ServiceErrorTransferring);
                    }
                    else
                    {
                        this.UpdateNotificationIcon(Resources.ServiceError);
                    }

                    if (!string.IsNullOrEmpty(state.ErrorTooltip))
                    {
                        // NotifyIcon.Text accepts at most 63 characters in .NET Framework, so a
                        // 100-character error tooltip keeps only its first 63.
                        toolTipText = state.ErrorTooltip.Substring(0, Math.Min(state.ErrorTooltip.Length, 63));
                    }
                    else
                    {
                        toolTipText = string.Format(Resources.TooltipServiceErrors, Constants.ProductName);
                    }

                    if (!state.SuppressNotification)
                    {
                        balloonTipText = string.Format(Resources.BalloonTipServiceError, state.ErrorCaption);
                    }

                    break;
                case ServiceStatus.Ready:
                    if (state.IsTransferring)
                    {
                        this.UpdateNotificationIcon(Resources.ServiceTransferring);
                        toolTipText = string.Format(Resources.TooltipServiceTransferring, Constants.ProductName);
                    }
                    else
                    {
                        this.UpdateNotificationIcon(Resources.ServiceRunning);
                        toolTipText = string.Format(Resources.TooltipServiceRunning, Constants.ProductName);
                    }

                    break;
                default:
                    this.UpdateNotificationIcon(Resources.ServiceStopped);
                    toolTipText = Constants.ProductName;
                    break;
            }

            this.notifyIcon.Text = toolTipText;

            // A balloon appears only when its text differs from the last one; Failed uses a
            // warning icon, NotReady an info icon, and each shows for 5000 ms.
            if (!string.IsNullOrEmpty(balloonTipText))
            {
                if (balloonTipText != this.lastBalloonTipText)
                {
                    var icon = state.ServiceStatus == ServiceStatus.Failed
                        ? ToolTipIcon.Warning
                        : ToolTipIcon.Info;
                    this.notifyIcon.ShowBalloonTip(5000, Constants.ProductName, balloonTipText, icon);
                }
            }
            else if (!string.IsNullOrEmpty(this.lastBalloonTipText))
            {
                // Close any existing balloon tip
                this.notifyIcon.Visible = false;
                this.notifyIcon.Visible = true;
            }

            // Storing the empty string here makes the hide-and-show dismissal run only on the
            // first update after a balloon stops applying.
            this.lastBalloonTipText = balloonTipText;
        }

        private void UpdateContextMenu(ServiceState state)
        {
            // Start, stop and restart are enabled from the live ServiceManager checks rather than
            // from the passed state, so they follow the actual service even while the shown status
            // is transitional.
            this.startServiceToolStripMenuItem.Enabled = this.serviceManager.IsInstalled &&
                                                         !this.serviceManager.IsRunning;
            this.restartServiceToolStripMenuItem.Enabled = this.serviceManager.IsInstalled &&
                                                           this.serviceManager.IsRunning;
            this.stopServiceToolStripMenuItem.Enabled = this.serviceManager.IsInstalled &&
                                                        this.serviceManager.IsRunning;

            if (state.ServiceStatus == ServiceStatus.NotReady)
            {
                // Make setup option stand out to attract users attention
                this.SetSetupMenuFontStyle(FontStyle.Bold);
            }
            else
            {
                this.SetSetupMenuFontStyle(FontStyle.Regular);
            }

            // Connection setup needs a working proxy, and settings are only offered in Ready or
            // Failed, when the service can answer.
            this.setupToolStripMenuItem.Enabled = this.serviceControl != null;
            this.settingsToolStripMenuItem.Enabled = (state.ServiceStatus == ServiceStatus.Ready ||
                                                      state.ServiceStatus == ServiceStatus.Failed);
            // The error information item exists only while the service has Failed, the case in
            // which the state carries an error caption and description.
            this.showErrorInformationToolStripMenuItem.Visible = state.ServiceStatus == ServiceStatus.Failed;
        }

        /// <summary>
        /// The new font is built from the item's current font before the old one is disposed, so
        /// the menu item never refers to a disposed font.
        /// </summary>
        private void SetSetupMenuFontStyle(FontStyle style)
        {
            var previousFont = this.setupMenuFont;
            this.setupMenuFont = new Font(this.setupToolStripMenuItem.Font, style);
            this.setupToolStripMenuItem.Font = this.setupMenuFont;
            previousFont?.Dispose();
        }

        /// <summary>
        /// Converts the image to an icon through GetHicon; Icon.FromHandle does not take ownership
        /// of that handle, so the previous icon's handle is freed with DestroyIcon after the new
        /// one is in place.
        /// </summary>
        private void UpdateNotificationIcon(Image image)
        {
            try
            {
                var oldIcon = this.notifyIcon.Icon;
                var bitmap = new Bitmap(image);
                var icon = Icon.FromHandle(bitmap.GetHicon());
                bitmap.Dispose();
                this.notifyIcon.Icon = icon;

                if (oldIcon != null)
                {
                    NativeMethods.DestroyIcon(oldIcon.Handle);
                }
            }
            catch (Exception ex)
            {
                // A failed conversion is only logged; the tray keeps its previous icon.
                Log.Debug("Update Notification Icon Error", ex);
            }
        }

        /// <summary>
        /// Checks in order whether the service is installed, then running, then connects only when
        /// no proxy exists; with a live proxy it leaves the state unchanged.
        /// </summary>
        private void InitServiceControl()
        {
            if (!this.serviceManager.IsInstalled)
            {
                this.SetServiceState(new ServiceState(ServiceStatus.NotInstalled));
                return;
            }

            if (!this.serviceManager.IsRunning)
            {
                this.SetServiceState(new ServiceState(ServiceStatus.Stopped));
                return;
            }

            if (this.serviceControl == null)
            {
                try
                {
                    this.serviceControl = this.ipcCommunicator.SetupClient();
                    ServiceState state = this.serviceControl.State;
                    this.SetServiceState(state);
                    this.devToolStripMenuItem.Visible = false;
                }
                catch (System.Runtime.Remoting.RemotingException ex1)
                {
                    // The error is logged only on the first failure, so a service unreachable for
                    // many 5-second polls writes one log line rather than one per poll.
                    if (this.lastServiceState.ServiceStatus != ServiceStatus.Error)
                    {
                        Log.Error("Could not connect to service: " + ex1.Message);
                    }

                    this.serviceControl = null;
                    this.SetServiceState(new ServiceState(ServiceStatus.Error));
                }
            }
        }

        private void OpenConnectionSetupForm()
        {
            try
            {
                if (this.serviceControl != null)
                {
                    ConnectionSetupForm.ShowForm(this.serviceControl);
                }
            }
            catch (System.Runtime.Remoting.RemotingException ex)
            {
                this.ShowServiceUnreachable("connection setup", ex);
            }
        }

        private void ShowServiceUnreachable(string what, Exception ex)
        {
            Log.Error("Could not open " + what + ": " + ex.Message);
            MessageBox.Show(
                "Could not communicate with the service. " + ex.Message,
                Constants.ProductName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows the caption and description of the last Failed state in a modal form placed 20
        /// pixels in from the bottom right of the primary screen's working area.
        /// </summary>
        private void ShowErrorInfo()
        {
            using (var errorForm = new ErrorInfoForm(this.lastServiceState.ErrorCaption,
                this.lastServiceState.ErrorDescription))
            {
                errorForm.Location =
                    new Point(Screen.PrimaryScreen.WorkingArea.Right - errorForm.Size.Width - 20,
                        Screen.PrimaryScreen.WorkingArea.Bottom - errorForm.Size.Height - 20);
                errorForm.ShowDialog();
            }
        }

        #region Event handlers

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Log.Info("Closing form. Reason: {0}", e.CloseReason);
            // Closing by the user only hides the form unless allowClose is set; other reasons such
            // as Windows shutdown or Application.Exit close it normally.
            if (e.CloseReason == CloseReason.UserClosing && !this.allowClose)
            {
                this.Hide();
                e.Cancel = true;
            }
        }

        private void ExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The loop has no main form whose closing would dispose the icon: it is hidden first, or
            // ending the process fails on it.
            this.notifyIcon.Visible = false;
            Application.Exit();
        }

        private void ServiceConnectionMonitorTimer_Tick(object sender, EventArgs e)
        {
            // Reset on every tick; after the first tick this keeps the poll period at 5 seconds.
            this.serviceConnectionMonitorTimer.Interval = 5000;

            // While a start, stop or restart is under way the tick does nothing; the delay timer
            // in ElevatedProcess_OnExit calls InitServiceControl, which sets a new state and lets
            // polling resume.
            if (this.lastServiceState.ServiceStatus == ServiceStatus.Starting ||
                this.lastServiceState.ServiceStatus == ServiceStatus.Stopping ||
                this.lastServiceState.ServiceStatus == ServiceStatus.Restarting)
            {
                return;
            }

            if (!this.serviceManager.IsRunning)
            {
                // InitServiceControl reports NotInstalled or Stopped here, and the proxy is
                // dropped so a restarted service gets a fresh connection.
                this.InitServiceControl();
                this.serviceControl = null;
                return;
            }

            if (this.serviceControl == null)
            {
                this.InitServiceControl();
            }
            else
            {
                try
                {
                    // A RemotingException means the channel no longer reaches the service, so the
                    // proxy is discarded and a reconnect is tried within the same tick.
                    this.SetServiceState(this.serviceControl.State);
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    Log.Debug("Refreshing service connection...");
                    this.serviceControl = null;
                    this.InitServiceControl();
                }
            }
        }

        private void SetupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.OpenConnectionSetupForm();
        }

        private void StartServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The helper process runs this program with a start verb; only when it launches is the
            // proxy dropped and Starting shown, otherwise nothing changes.
            var elevatedProcess = new ElevatedProcess();
            elevatedProcess.OnExit += this.ElevatedProcess_OnExit;

            if (elevatedProcess.Start(Program.StartServiceVerb))
            {
                this.serviceControl = null;
                this.SetServiceState(new ServiceState(ServiceStatus.Starting));
            }
        }

        private void StopServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same flow as start, with the stop verb and the Stopping state.
            var elevatedProcess = new ElevatedProcess();
            elevatedProcess.OnExit += this.ElevatedProcess_OnExit;

            if (elevatedProcess.Start(Program.StopServiceVerb))
            {
                this.serviceControl = null;
                this.SetServiceState(new ServiceState(ServiceStatus.Stopping));
            }
        }

        private void RestartServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same flow as start, with the restart verb and the Restarting state.
            var elevatedProcess = new ElevatedProcess();
            elevatedProcess.OnExit += this.ElevatedProcess_OnExit;

            if (elevatedProcess.Start(Program.RestartServiceVerb))
            {
                this.serviceControl = null;
                this.SetServiceState(new ServiceState(ServiceStatus.Restarting));
            }
        }

        private void ElevatedProcess_OnExit(object sender, EventArgs e)
        {
            // The exit event can arrive off the UI thread, so the handler reposts itself through
            // BeginInvoke with the same arguments before touching any control.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler(this.ElevatedProcess_OnExit), sender, e);
            }
            else
            {
                // The sender is expected to be the exited helper Process, whose exit code shows
                // whether the elevated action worked.
                var process = (Process)sender;

                // A nonzero exit code is shown to the user, but monitoring still resumes below so
                // the icon reflects whatever state the service reached.
                if (process.ExitCode != 0)
                {
                    MessageBox.Show(
                        "The operation failed. Exit code: " + process.ExitCode,
                        Constants.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }

                // Give service some time to start before initinating service monitoring
                var delayTimer = new Timer { Interval = 3000 };
                // One-shot timer: its first tick stops and disposes it, then InitServiceControl
                // replaces the transitional state so normal ticks take over again.
                delayTimer.Tick += (s, args) =>
                {
                    delayTimer.Stop();
                    delayTimer.Dispose();
                    this.InitServiceControl();
                };
                delayTimer.Start();
            }
        }

        private void SaveLogsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Failures while saving are tracked and shown as an error balloon; this balloon is
                // not recorded in lastBalloonTipText, so the state-driven balloon logic ignores
                // it.
                var logManager = new LogManager();
                logManager.SaveLogs();
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackError("Save Logs Failed", ex);
                string balloonTipText = "Failed to save logs. " + ex.Message;
                this.notifyIcon.ShowBalloonTip(5000, Constants.ProductName, balloonTipText, ToolTipIcon.Error);
            }
        }

        private void AboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var aboutBox = new AboutBox())
            {
                // Placed like the error form, 20 pixels in from the bottom right of the primary
                // screen's working area.
                aboutBox.Location =
                    new Point(Screen.PrimaryScreen.WorkingArea.Right - aboutBox.Size.Width - 20,
                        Screen.PrimaryScreen.WorkingArea.Bottom - aboutBox.Size.Height - 20);
                aboutBox.ShowDialog();
            }
        }

        private void HelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The click is tracked first, then the online manual opens through the shell's default
            // handler for the address.
            TrackerFactory.Instance.TrackEvent("Help Clicked");
            Process.Start("https://www.vendor.example/products/online-manual/64070");
        }

        private void ShowErrorInformationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item is only visible while Failed, but the state can change between opening
            // the menu and clicking, so it is checked again here.
            if (this.lastServiceState.ServiceStatus == ServiceStatus.Failed)
            {
                this.ShowErrorInfo();
            }
        }

        private void SettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog receives the capabilities read from the service over IPC; a
                // communication failure is logged and reported in a message box.
                SettingsDialog.ShowForm(this.serviceControl.ServiceCapabilities);
            }
            catch (System.Runtime.Remoting.RemotingException ex)
            {
                this.ShowServiceUnreachable("settings", ex);
            }
        }

        private void SettingsDialog_OnSaved(object sender, EventArgs e)
        {
            try
            {
                // After settings are saved the service is asked to restart its HTTP listener if a
                // proxy exists; communication failures are ignored, and the next poll finds any
                // broken connection.
                this.serviceControl?.RestartHttpListener();
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
            }
        }

        #endregion
    }
}
