/*
 * Opens one window with a few of the library's WinForms controls. It logs in to the VMS (here the
 * stand-in site on this machine), adds one camera of a TELVONEX model through the library's
 * recording server service when the site has none, and shows the site's cameras: a notification
 * bar counts them and its link opens the library's device picker; the progress bar shows how many
 * of them were picked. Usage: OptimizerCommonUI.Example.exe [management server address], default
 * http://127.0.0.1:8081/; the user and password are those VMS_USER and VMS_PASSWORD name.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.UI;
using Telvonex.OptimizerCommon.UI.Controls;
using Telvonex.OptimizerCommon.UI.Elements;
using VideoOS.Platform;
using VideoOS.Platform.Login;
using SdkEnvironment = VideoOS.Platform.SDK.Environment;

namespace Telvonex.Examples.OptimizerCommonUI
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var server = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:8081/");
            var user = Environment.GetEnvironmentVariable("VMS_USER");
            var password = Environment.GetEnvironmentVariable("VMS_PASSWORD");
            SdkEnvironment.Initialize();
            SdkEnvironment.AddServer(false, server, Util.BuildCredentialCache(server, user, password, "Basic"), false);
            SdkEnvironment.Login(server, Guid.NewGuid(), "OptimizerCommonUI.Example", "1.0", "Telvonex", false);

            if (Configuration.Instance.GetItemsByKind(Kind.Camera).Count == 0)
            {
                var recordingServer = new ConfigApiUtilityService().GetAllRecordingServers().First();
                new RecordingServerConfigurationService(EnvironmentManager.Instance.MasterSite.ServerId)
                    .AddHardware(recordingServer, "http://127.0.0.1:1/", "HardwareDriver[2]", user, password);
            }

            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }

    public class ExampleForm : OptimizerForm
    {
        private readonly NotificationBarContainer notifications = new NotificationBarContainer { Dock = DockStyle.Top };
        private readonly TelvonexProgressBar picked = new TelvonexProgressBar { Dock = DockStyle.Top, Height = 12, ForeColor = Color.FromArgb(0, 157, 220), BackColor = Color.White };
        private readonly MarqueeBar busy = new MarqueeBar { Dock = DockStyle.Top, Height = 6, ForeColor = Color.FromArgb(255, 204, 51), BackColor = Color.White };
        private readonly TwoStateButton mode = new TwoStateButton { TextLeft = "Live", TextRight = "Playback", Location = new Point(12, 110), Size = new Size(220, 32) };
        private readonly XProtectCheckBox onlyChannel1 = new XProtectCheckBox { Text = "Only channel 1", Checked = true, Location = new Point(250, 114), Size = new Size(160, 24) };
        private readonly SmartLinkLabel status = new SmartLinkLabel { Location = new Point(12, 160), AutoSize = true };

        public ExampleForm()
        {
            Text = "OptimizerCommon UI";
            // As tall as the device picker, which opens centred on it: Mono keeps no centred dialog on the screen.
            ClientSize = new Size(460, 380);
            BackColor = Color.White;
            Controls.Add(status);
            Controls.Add(onlyChannel1);
            Controls.Add(mode);
            Controls.Add(picked);
            Controls.Add(busy);
            Controls.Add(notifications);

            var cameras = Configuration.Instance.GetItemsByKind(Kind.Camera);
            var bar = new NotificationBar(new Bitmap(12, 12)) { Info = $"{cameras.Count} camera(s) on {EnvironmentManager.Instance.MasterSite.ServerId.ServerHostname}. [Pick devices]" };
            bar.ApplyTheme(new Theme());
            bar.OnLinkClicked += (s, e) => PickDevices(cameras.Count);
            bar.OnClose += (s, e) => notifications.HideNotificationBar(bar);
            notifications.ShowNotificationBar(bar);
            mode.SelectionChanged += (s, e) => ShowStatus();
            onlyChannel1.CheckedChanged += (s, e) => ShowStatus();
            busy.Start();
            ShowStatus();
        }

        private void ShowStatus()
        {
            status.MarkupText = $"Mode: [{(mode.LeftSelected ? "Live" : "Playback")}], channel 1 only: [{(onlyChannel1.Checked ? "yes" : "no")}]";
        }

        private void PickDevices(int cameraCount)
        {
            using (var picker = new DevicePickerForm("Cameras", onlyShowDevice1: onlyChannel1.Checked))
            {
                if (picker.ShowDialog(this) == DialogResult.OK)
                {
                    picked.Progress = cameraCount == 0 ? 0 : (double)(picker.SelectedFqids?.Count ?? 0) / cameraCount;
                }
            }
        }
    }
}
