/*
 * Wraps the platform's RetrievalTaskManager and handles its connection to the master site.
 * StartRetrieveSession opens one connection that serves many Retrieve calls until Dispose. Without
 * a session, Retrieve connects and disposes around each single call. CleanupOldTasksAsync connects
 * on its own, collects the device GUIDs of every source, clears retrieval tasks older than a day
 * that belong to those devices, and then disposes the connection.
 */
using Telvonex.ApplicationTracking;
using Telvonex.BodyWornCameraService.Management;
using Telvonex.LoggerRegistryConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.SDK.RemoteRetrievalTasks;

namespace Telvonex.BodyWornCameraService.Transfer
{
    internal class TaskManagerService : ITaskManagerService, IDisposable
    {
        private RetrievalTaskManager manager;
        /// <summary>
        /// Set only by StartRetrieveSession and never cleared; it decides whether Retrieve manages
        /// the connection itself.
        /// </summary>
        private bool sessionStarted;

        public void Dispose()
        {
            // The manager is null until Connect runs, and it is disconnected only while still
            // connected.
            if (manager != null)
            {
                if (manager.IsConnected)
                {
                    manager.Disconnect();
                }
                manager.Dispose();
            }
        }

        public void StartRetrieveSession()
        {
            Connect();
            sessionStarted = true;
        }

        public RetrievalTask Retrieve(Guid deviceId, DateTime start, DateTime end)
        {
            if (!sessionStarted)
                Connect();

            try
            {
                var task = manager.Retrieve(deviceId, start, end);
                return task;
            }
            finally
            {
                if (!sessionStarted)
                    Dispose();
            }
        }

        public async Task CleanupOldTasksAsync()
        {
            Connect();
            try
            {
            var deviceGuidList = new List<Guid>();
            IDriverManagement driverManagement = new DriverManagement();
            var sources = await driverManagement.GetSourcesAsync();
            foreach (var source in sources)
            {
                driverManagement.GetDevices(source, out var videoDevice, out var audioDevice, out var metadataDevice);
                deviceGuidList.Add(new Guid(videoDevice.Id));
                deviceGuidList.Add(new Guid(audioDevice.Id));
                if (metadataDevice != null)
                {
                    deviceGuidList.Add(new Guid(metadataDevice.Id));
                }
            }
            var response = manager.GetTasks();
            Log.Info($"Number of total tasks on RecordingServer {response.Count}");
            int countTaskCleaned = 0;
            foreach (var task in response)
            {
                // Only tasks created more than a day ago on a known device are touched. Example: a
                // task created 25 hours ago on a listed camera is considered, while one created 23
                // hours ago is skipped.
                if (task.CreationTime < DateTime.Now.AddDays(-1) && deviceGuidList.Any(item => item.Equals(task.DeviceId)))
                {
                    if (task.State == TaskState.Finished || task.State == TaskState.Complete || task.State == TaskState.Inactive)
                    {
                        // Inactive tasks are stopped and refreshed first, so their new state can
                        // qualify for the cleanup check below.
                        if (task.State == TaskState.Inactive)
                        {
                            task.Stop();
                            task.Refresh();
                        }
                    }

                    // Only tasks in Complete, Error or Finished are removed and counted;
                    // InProgress tasks are left on the server.
                    if (task.State == TaskState.Complete || task.State == TaskState.Error || task.State == TaskState.Finished)
                    {
                        countTaskCleaned++;
                        task.Cleanup();
                    }
                }
            }
            Log.Info($"Cleaned up {countTaskCleaned} jobs on RecordingServer");
            }
            finally
            {
                Dispose();
            }
        }

        private void Connect()
        {
            // Each call creates a new manager, replaces the field and connects it before
            // returning.
            manager = new RetrievalTaskManager(EnvironmentManager.Instance.MasterSite);
            Log.Debug($"Connecting RetrievalTaskManager - {EnvironmentManager.Instance.MasterSite.ServerId.Uri}");
            manager.Connect();
        }
    }
}
