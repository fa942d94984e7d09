/*
 * Shows the device picker on the shared UI thread against a site holding freshly added hardware,
 * waits until its checked list has loaded that hardware's cameras, then checks one entry and reads
 * the selection back. The finally block sets the environment type to Standalone and deletes the
 * hardware.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.UI.Controls;
using Telvonex.Tests.OptimizerCommon;
using VideoOS.Platform;
using Xunit;

namespace Telvonex.Tests.OptimizerCommonUI
{
    public class DevicePickerTests
    {
        [Fact]
        public void DevicePickerListsTheSitesCamerasAndReturnsTheCheckedOnes() => UiThread.Run(() =>
        {
            Vms.Login();
            // First takes any recording server, so this test does not depend on the site having
            // exactly one.
            var recordingServer = new ConfigApiUtilityService().GetAllRecordingServers().First();
            var recordingServers = new RecordingServerConfigurationService(EnvironmentManager.Instance.MasterSite.ServerId);
            // The hardware's address points at port 1 on the local machine; only its cameras in
            // the configuration matter here.
            var hardware = recordingServers.AddHardware(recordingServer, "http://127.0.0.1:1/", "HardwareDriver[2]", "root", "pass");
            var hardwareId = hardware.Properties.Single(p => p.Key == "Id").Value;
            var cameras = Configuration.Instance.GetItemsByKind(Kind.Camera).Where(c => c.FQID.ParentId.ToString() == hardwareId).ToList();
            // The picker's filter checks the VMS version: a standalone program by its own version, which
            // a test host lacks (the check throws and every item stays); the VMS client by the site's.
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.SmartClient;

            try
            {
                using (var picker = new DevicePickerForm("Cameras"))
                {
                    picker.Show();
                    var list = WinFormsControlsTests.Find<CheckedListBox>(picker);
                    var until = DateTime.Now.AddSeconds(30);
                    // The list fills after Show returns, so the loop pumps messages on this UI
                    // thread for up to 30 seconds until the item count reaches the camera count.
                    while (list.Items.Count < cameras.Count && DateTime.Now < until)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }

                    // Comparing the sorted names means the list must hold exactly this hardware's
                    // cameras, in any order.
                    Assert.Equal(cameras.Select(c => c.Name).OrderBy(n => n), list.Items.Cast<object>().Select(i => i.ToString()).OrderBy(n => n));

                    // Checking the first entry and closing the form fills SelectedFqids; the
                    // asserted id is matched against every camera with that name, since names can
                    // repeat.
                    list.SetItemChecked(0, true);
                    picker.Close();

                    Assert.Contains(picker.SelectedFqids.Single().ObjectId, cameras.Where(c => c.Name == list.Items[0].ToString()).Select(c => c.FQID.ObjectId));
                }
            }
            finally
            {
                EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Standalone;
                recordingServers.DeleteHardware(hardware);
            }
        });
    }
}
