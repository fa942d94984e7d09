// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: remote retrieval, only the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Managers;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.SDK.RemoteRetrievalTasks
{
    /// <summary>
    /// The recording server's remote retrieval: a task pulls a device's recording from the device's
    /// driver, as the host does: it loads the hardware's driver (a DriverDefinition in a *Driver.dll
    /// of the folder that VMS_DRIVER_FOLDER names, else of the program's folder), connects a
    /// container to the hardware address, then MoveTo the start, ReadData and Navigate until the
    /// driver has no more data or the end time is reached, and Destroy.
    /// </summary>
    public class RetrievalTaskManager : IDisposable
    {
        public const string DriverFolderVariable = "VMS_DRIVER_FOLDER";

        private static readonly List<RetrievalTask> Tasks = new List<RetrievalTask>();
        private readonly FQID site;

        public RetrievalTaskManager(FQID site)
        {
            this.site = site;
        }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Connects to nothing in this stub: it only checks that a site is logged in and that the
        /// manager has one, unlike the SDK, whose manager connects to the site's recording servers.
        /// </summary>
        public void Connect()
        {
            if (VmsSite.Current == null || site == null)
            {
                throw new CommunicationMIPException("Not logged in to the site");
            }

            IsConnected = true;
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public void Dispose()
        {
            Disconnect();
        }

        public List<RetrievalTask> GetTasks()
        {
            lock (Tasks)
            {
                return Tasks.ToList();
            }
        }

        public RetrievalTask Retrieve(Guid deviceId, DateTime start, DateTime end)
        {
            if (!IsConnected)
            {
                throw new CommunicationMIPException("RetrievalTaskManager is not connected");
            }

            var vms = VmsSite.Current;
            var device = new[] { "Camera", "Microphone", "Metadata" }
                .Select(kind => vms.Find(kind + "[" + deviceId + "]"))
                .FirstOrDefault(item => item != null)
                ?? throw new PathNotFoundMIPException("No device " + deviceId);
            var hardwarePath = device.ParentPath.Substring(0, device.ParentPath.IndexOf('/'));
            var hardware = vms.Find(hardwarePath);
            var task = new RetrievalTask(deviceId, device.DisplayName, t => { lock (Tasks) { Tasks.Remove(t); } });
            lock (Tasks)
            {
                Tasks.Add(task);
            }

            var address = Value(hardware, "Address");
            var driverName = vms.Find(Value(hardware, "HardwareDriverPath"))?.DisplayName;
            var password = vms.GetHardwarePassword(hardwarePath);
            // The retrieval runs in this process on a pool thread instead of on a recording
            // server, so Retrieve returns at once with the task still Inactive.
            Task.Run(() => Run(task, driverName, device.ItemType, address, Value(hardware, "UserName"), password, start, end));
            return task;
        }

        private static void Run(RetrievalTask task, string driverName, string deviceKind, string address, string userName, string password, DateTime start, DateTime end)
        {
            try
            {
                using (var container = DriverHost.Connect(LoadDriver(driverName), address, userName, password))
                {
                    var driverDevice = container.ConfigurationManager.GetDevices()
                        .First(d => d.DeviceType.ToString() == deviceKind && d.SupportsRemoteRetrieval);
                    var playback = container.PlaybackManager;
                    var playbackId = playback.Create(driverDevice.DeviceId.ToString());
                    try
                    {
                        if (task.Cancellation.IsCancellationRequested || !playback.MoveTo(playbackId, start, MoveCriteria.Exact))
                        {
                            task.State = TaskState.Error;
                            return;
                        }

                        task.State = TaskState.InProgress;
                        for (var read = playback.ReadData(playbackId); read != null; read = playback.ReadData(playbackId))
                        {
                            var done = (read.Next - start).Ticks * 100.0 / Math.Max(1, (end - start).Ticks);
                            task.PercentCompleted = (int)Math.Max(0, Math.Min(100, done));
                            // Pulled metadata is recorded for the device; the playback source reads it back.
                            foreach (var frame in read.Frames ?? new List<DriverFramework.Data.PlaybackFrame>())
                            {
                                // Only metadata frames are kept in this stub. Video and audio
                                // frames that the driver returns are dropped, whereas the SDK's
                                // retrieval stores them all in the recording server's database.
                                if (frame.Header is DriverFramework.Data.MetadataHeader header)
                                {
                                    MetadataRecording.Record(task.DeviceId, header.Timestamp.ToUniversalTime(), System.Text.Encoding.UTF8.GetString(frame.Data));
                                }
                            }

                            if (read.Next >= end || task.Cancellation.IsCancellationRequested || !playback.Navigate(playbackId, NavigateCriteria.Next))
                            {
                                break;
                            }
                        }

                        task.PercentCompleted = 100;
                        task.State = task.Cancellation.IsCancellationRequested ? TaskState.Error : TaskState.Finished;
                    }
                    finally
                    {
                        playback.Destroy(playbackId);
                    }
                }
            }
            catch (Exception)
            {
                task.State = TaskState.Error;
            }
        }

        /// <summary>The driver for the hardware: the one whose name the hardware's driver has, else the only one there is.</summary>
        private static DriverDefinition LoadDriver(string driverName)
        {
            var definitions = Definitions(out var folder);
            return definitions.FirstOrDefault(d => d.GetDriverInfo().Name == driverName)
                ?? definitions.SingleOrDefault()
                ?? throw new InvalidOperationException("No driver for " + driverName + " in " + folder);
        }

        /// <summary>The plug-in driver whose id the hardware driver has; null when there is none.</summary>
        internal static DriverDefinition FindDriver(string driverId)
        {
            return Definitions(out _).FirstOrDefault(d => string.Equals(d.GetDriverInfo().DriverId.ToString(), driverId, StringComparison.OrdinalIgnoreCase));
        }

        private static List<DriverDefinition> Definitions(out string folder)
        {
            folder = System.Environment.GetEnvironmentVariable(DriverFolderVariable);
            if (string.IsNullOrEmpty(folder))
            {
                folder = AppDomain.CurrentDomain.BaseDirectory;
            }

            return Directory.GetFiles(folder, "*Driver.dll")
                .SelectMany(file => Assembly.LoadFrom(file).GetTypes())
                .Where(type => typeof(DriverDefinition).IsAssignableFrom(type) && !type.IsAbstract)
                .Select(type => (DriverDefinition)Activator.CreateInstance(type))
                .ToList();
        }

        private static string Value(ConfigurationAPI.ConfigurationItem item, string key)
        {
            return item.Properties.FirstOrDefault(p => p.Key == key)?.Value;
        }
    }
}
