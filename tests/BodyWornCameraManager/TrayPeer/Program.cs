using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.BodyWornCamera.Service.Dev;
using Telvonex.BodyWornCamera.Util;
using Telvonex.BodyWornCameraManager;
using Telvonex.BodyWornCameraManager.Forms;
using Telvonex.BodyWornCameraManager.Settings;
using Telvonex.BodyWornCameraManager.Setup;

namespace Telvonex.Tests.TrayPeer
{
    /// <summary>
    /// The service as the tray sees it: not logged in to the VMS (a failure) until a login with the
    /// password "secret"; then ready. Tells on standard output when the tray restarts its listener.
    /// </summary>
    public class PeerService : IServiceControl
    {
        private XProtectConnectionInfo vmsConnectionInfo = new XProtectConnectionInfo();

        public ServiceState State => IsVmsConnected
            ? new ServiceState(ServiceStatus.Ready)
            : new ServiceState("Not logged in to the VMS", "The service has no VMS login. Open the connection setup.");

        public bool IsVmsConnected => !string.IsNullOrEmpty(vmsConnectionInfo.ServerAddress);

        public bool IsSignalingServerConnected => false;

        public VmsConnectionInfo VmsConnectionInfo => vmsConnectionInfo;

        public NetworkDeviceConnectionInfo SignalingServerConnectionInfo => new NetworkDeviceConnectionInfo("https://127.0.0.1:8443");

        public ServiceCapabilities ServiceCapabilities => ServiceCapabilities.RetentionTimeConfiguration;

        public ServiceSettings ServiceSettings { get; set; }

        public LoginInfo ConnectSignalingServer(NetworkDeviceConnectionInfo connectionInfo) => new LoginInfo(LoginResult.ServerNotFound);

        public void DisconnectSignalingServer()
        {
        }

        public LoginInfo Login(VmsConnectionInfo connectionInfo)
        {
            var xProtect = (XProtectConnectionInfo)connectionInfo;
            if (xProtect.Password != "secret")
            {
                return new LoginInfo(LoginResult.InvalidCredentials);
            }

            vmsConnectionInfo = new XProtectConnectionInfo(xProtect.ServerAddress, xProtect.UserName, string.Empty, xProtect.Domain, xProtect.BasicAuthentication);
            return new LoginInfo(LoginResult.Success);
        }

        public void RestartHttpListener()
        {
            Console.WriteLine("service: listener restarted");
        }

        public void SendDevCommand(DevCommand command)
        {
        }
    }

    /// <summary>The same service run by mono-service (the stand-in service control manager starts it).</summary>
    public class PeerWindowsService : ServiceBase
    {
        private readonly ServiceControlIpcCommunicator communicator = new ServiceControlIpcCommunicator();

        protected override void OnStart(string[] args) => communicator.SetupServer(new PeerService());

        protected override void OnStop()
        {
            communicator.Close();
            // The tray's open IPC connection would keep the process alive after the stop.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                System.Threading.Thread.Sleep(500);
                Environment.Exit(0);
            });
        }
    }

    public static class Program
    {
        private static MainForm tray;

        [STAThread]
        public static int Main(string[] args)
        {
            switch (args[0])
            {
                case "service":
                    var communicator = new ServiceControlIpcCommunicator();
                    communicator.SetupServer(new PeerService());
                    Console.WriteLine("ready");
                    Console.In.ReadToEnd();
                    communicator.Close();
                    return 0;
                case "windows-service":
                    return RunWindowsService();
                case "running":
                case "stopped":
                    return RunTray(args[0]);
                default:
                    // ElevatedProcess starts the entry assembly (this one) again with the verb: the
                    // manager's own Program takes it.
                    Telvonex.BodyWornCameraManager.Program.Main(args);
                    return Environment.ExitCode;
            }
        }

        // A method of its own: the tray's process loads the stand-in System.ServiceProcess, which has no ServiceBase.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int RunWindowsService()
        {
            ServiceBase.Run(new PeerWindowsService());
            return 0;
        }

        private static int RunTray(string scenario)
        {
            // A dialog nobody closes would hold the tray: the run ends after three minutes.
            new System.Threading.Timer(state =>
            {
                Console.WriteLine("timed out");
                Environment.Exit(3);
            }, null, 180000, System.Threading.Timeout.Infinite);
            // The service is installed (in the registry that MONO_REGISTRY_PATH names): this exe is its image.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + Constants.ServiceName))
            {
                key.SetValue("DisplayName", Constants.ServiceName);
                key.SetValue("ImagePath", $"\"{Assembly.GetEntryAssembly().Location}\" windows-service");
                key.SetValue("Start", 3);
            }

            DiagnosticsHelper.InitLoggingAndTracking(typeof(MainForm).Assembly, false, true);
            Application.ThreadException += (sender, e) => Console.WriteLine("thread exception: " + e.Exception);
            tray = new MainForm();
            var start = new Timer { Interval = 100 };
            start.Tick += async (sender, e) =>
            {
                start.Stop();
                try
                {
                    await (scenario == "running" ? Running() : Stopped());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("driver failed: " + ex);
                }

                Click("exitToolStripMenuItem");
            };
            start.Start();
            // Mono ticks a WinForms timer only once the loop's main form has loaded, and the tray's
            // form never shows: the loop runs without a main form, as the form's own handle is made.
            var handle = tray.Handle;
            Application.Run();
            Console.WriteLine("exited");
            return 0;
        }

        /// <summary>The service runs and reports a failure until the connection setup logs it in.</summary>
        private static async Task Running()
        {
            await WaitForTooltip(text => text.EndsWith("errors"));

            var errorInfo = ActOn<ErrorInfoForm>(form => Console.WriteLine($"error info: {Text(form, "captionLabel")} | {Text(form, "descriptionTextBox")}"));
            Click("showErrorInformationToolStripMenuItem");
            await errorInfo;

            Click("setupToolStripMenuItem");
            var setup = Application.OpenForms.OfType<ConnectionSetupForm>().Single();
            Console.WriteLine("setup shown: " + ConnectionSetupForm.IsShown);
            SetText(setup, "serverAddressTextBox", "http://127.0.0.1:8081");
            SetText(setup, "userNameTextBox", "admin");
            SetText(setup, "passwordTextBox", "wrong");
            Get<Button>(setup, "loginButton").PerformClick();
            Console.WriteLine("login: " + Text(setup, "loginResultLabel"));
            SetText(setup, "passwordTextBox", "secret");
            Get<Button>(setup, "loginButton").PerformClick();
            Console.WriteLine("login: " + Text(setup, "loginResultLabel"));
            setup.Close();

            // A poll reads the new state.
            await WaitForTooltip(text => text.EndsWith("running"));

            var settings = ActOn<SettingsDialog>(form =>
            {
                Get<CheckBox>(form, "disableAlarmsCheckBox").Checked = true;
                Get<TextBox>(form, "offloadFolderTextBox").Text = "/tmp/offload";
                Get<Button>(form, "saveButton").PerformClick();
            });
            SettingsDialog.OnSaved += (sender, e) => Console.WriteLine("settings saved");
            Click("settingsToolStripMenuItem");
            await settings;

            // Mono's SaveFileDialog is a form of its own: its Save button takes the preset name in the current folder.
            var saveDialog = ActOn<Form>(form => Controls(form).OfType<Button>().First(button => button.Text == "Save").PerformClick(), form => form.GetType().Name == "DialogForm");
            Click("saveLogsToolStripMenuItem");
            await saveDialog;

            var about = ActOn<AboutBox>(form => Console.WriteLine($"about: {Text(form, "productLabel")} | {Text(form, "versionLabel")}"));
            Click("aboutToolStripMenuItem");
            await about;
        }

        /// <summary>The service is installed and stopped: the tray starts, restarts and stops it.</summary>
        private static async Task Stopped()
        {
            await WaitForTooltip(text => text.EndsWith("not running"));

            Click("startServiceToolStripMenuItem");
            PrintTray();
            await WaitForTooltip(text => !text.EndsWith("starting..."));

            Click("restartServiceToolStripMenuItem");
            PrintTray();
            await WaitForTooltip(text => !text.EndsWith("restarting..."));

            Click("stopServiceToolStripMenuItem");
            await WaitForTooltip(text => !text.EndsWith("stopping...") && !text.EndsWith("errors"));
        }

        /// <summary>Prints the tray once its tooltip meets the condition, or after 60 seconds (a loaded machine stops the service slowly).</summary>
        private static async Task WaitForTooltip(Func<string, bool> condition)
        {
            for (var wait = 0; wait < 60000 && !condition(Get<NotifyIcon>(tray, "notifyIcon").Text); wait += 200)
            {
                await Task.Delay(200);
            }

            PrintTray();
        }

        private static void PrintTray()
        {
            Console.WriteLine("tooltip: " + Get<NotifyIcon>(tray, "notifyIcon").Text);
            Console.WriteLine(string.Join(" ", new[] { "startService", "stopService", "restartService", "setup", "settings" }
                .Select(name => $"{name}={Get<ToolStripMenuItem>(tray, name + "ToolStripMenuItem").Enabled}"))
                + " errorInformation=" + Get<ToolStripMenuItem>(tray, "showErrorInformationToolStripMenuItem").Available);
            foreach (var form in Application.OpenForms.Cast<Form>().Where(form => form != tray))
            {
                Console.WriteLine("open: " + form.Text + ": " + string.Join(" ", Controls(form).Select(control => control.Text)));
            }
        }

        /// <summary>Acts on the dialog of type T once it is open, then closes it.</summary>
        private static async Task ActOn<T>(Action<T> action, Func<T, bool> match = null)
            where T : Form
        {
            T form;
            for (var wait = 0; (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f != tray && (match == null || match(f)))) == null; wait += 100)
            {
                if (wait > 10000)
                {
                    Console.WriteLine("open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().FullName + ":" + f.Text + ":" + f.Visible)));
                    Console.WriteLine("no dialog: " + typeof(T).Name);
                    return;
                }

                await Task.Delay(100);
            }

            await Task.Delay(500);
            Console.WriteLine("dialog: " + form.Text);
            action(form);
            if (!form.IsDisposed && form.Visible)
            {
                form.Close();
            }
        }

        private static IEnumerable<Control> Controls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(Controls(control)));

        private static void Click(string menuItem) => Get<ToolStripMenuItem>(tray, menuItem).PerformClick();

        private static T Get<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        private static string Text(Form form, string control) => Get<Control>(form, control).Text;

        private static void SetText(Form form, string control, string text) => Get<Control>(form, control).Text = text;
    }
}
