/*
 * Manages body-worn camera sources as hardware on the local recording server through the VideoOS
 * configuration API, matching each hardware entry to a SourceId by its driver path and its
 * address. Adding or updating a source first waits out a shared cool-down. Then, on a worker
 * thread, it adds or finds the hardware, resolves its camera, microphone and optional metadata
 * device, names and saves them, and reloads the SDK configuration. Lookups find the recording
 * server through an item finder and filter its hardware folder by driver and address. Long server
 * operations return a ServerTask, which is polled once a second until it reaches Error, Success or
 * Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.User;
using Telvonex.LoggerRegistryConfig;
using Telvonex.BodyWornCameraService.Util;
using Telvonex.OptimizerCommon.Administration;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;

namespace Telvonex.BodyWornCameraService.Management
{
    public class DriverManagement : IDriverManagement
    {
        /// <summary>
        /// Static, so every instance shares one lock and one timestamp. The cool-down therefore
        /// spaces hardware changes across the whole process, not per instance.
        /// </summary>
        private static object hardwareChangedTimeLock = new object();
        /// <summary>
        /// Starts at DateTime.MinValue, so the first WaitForHardwareCoolDown call finds a huge
        /// elapsed time and does not sleep. It is written in UTC by WaitForHardwareCoolDown.
        /// </summary>
        private static DateTime hardwareChangedTime;
        private readonly XProtectItemFinder xProtectItemFinder = new XProtectItemFinder();
        /// <summary>
        /// Minimum spacing between successive add or update calls, enforced by
        /// WaitForHardwareCoolDown.
        /// </summary>
        private readonly TimeSpan hardwareCoolDown = TimeSpan.FromSeconds(8);
        /// <summary>
        /// Built during field initialisation from MasterSite.ServerId, so
        /// EnvironmentManager.Instance.MasterSite must already be set when an instance is
        /// constructed.
        /// </summary>
        private IHardwareConfigurationService hardwareConfigurationService = new HardwareConfigurationService(EnvironmentManager.Instance.MasterSite.ServerId);

        public Task AddSourceAsync(SourceId sourceId, string displayName, string groupName, bool enableState) 
        {
            // Runs on the caller's thread before the task is created, so the caller itself may
            // block for up to the full cool-down.
            WaitForHardwareCoolDown();
            return Task.Run(new Action(() =>
            {
                // Only port 0 is handled. This keeps the device names below ending in "1", because
                // they append port + 1.
                if(sourceId.Port > 0) { throw new NotImplementedException("Port numbers higher than 0 is not supported"); }
                RecordingServer recordingServer = GetRecordingServer();
                // The driver is picked by comparing each installed driver's Id with
                // Constants.DriverId through CompareDriver. Only the first match is used.
                string driverPath = 
                    recordingServer.HardwareDriverFolder
                        .HardwareDrivers.Where(x => 
                            CompareDriver(x.Id, Constants.DriverId))
                        .FirstOrDefault()?.Path;

                if (driverPath == null)
                {
                    throw new DriverManagementException("Could not find hardware driver path"); 
                }

                // Starts an asynchronous server job. The new hardware's path is only known once
                // that job finishes, through serverTask.Path.
                ServerTask serverTask = recordingServer.AddHardware(
                    sourceId.Id,
                    driverPath,
                    Constants.DriverDefaultUser,
                    Constants.DriverDefaultPassword);

                // Wall-clock deadline of two minutes for the add job. The loop checks it after
                // each one-second poll, so the actual timeout can run up to about one poll longer.
                DateTime stopTime = DateTime.Now + TimeSpan.FromMinutes(2);

                // Success and Completed are both treated as finished. Only Error is reported,
                // below, after the loop exits.
                while (serverTask.State != StateEnum.Error && serverTask.State != StateEnum.Success && serverTask.State != StateEnum.Completed)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                    serverTask.UpdateState();
                    Log.Debug($"Adding hardware {serverTask.State}");

                    if (DateTime.Now > stopTime) { throw new TimeoutException(); }
                }

                if (serverTask.State == StateEnum.Error)
                {
                    throw new DriverManagementException($"Error adding hardware: \"{displayName}\"\n{serverTask.ErrorText}");
                }

                // Opens the newly created hardware by the path the finished task returned, and
                // applies the name and enabled flag in memory. Nothing is stored until
                // hardware.Save() below.
                var hardware = new Hardware(
                    EnvironmentManager.Instance.MasterSite.ServerId,
                    serverTask.Path)
                {
                    Name = displayName,
                    Enabled = enableState
                };
 
                // Finds the new hardware again by driver and parsed address, and picks its
                // devices. Camera or microphone can come back null, and the saves below would then
                // fail.
                GetDevices(sourceId, out Camera camera, out Microphone microphone, out Metadata metadata);

                // Group membership is set up before the devices are renamed and saved, so the
                // devices join the groups under their original names.
                AddDevicesToFolder(groupName, camera, microphone, metadata);
                // With port 0 and display name "Unit7", the camera is named "Unit7 - Camera 1".
                // The trailing space in the literal separates the name from the number.
                SaveCamera(camera, enableState, displayName + " - Camera ", sourceId.Port, true);
                SaveMicrophone(microphone, enableState, displayName + " - Microphone ", sourceId.Port, true);
                // Metadata is only saved when the hardware exposes a metadata device, because
                // GetDevices returns null for metadata otherwise.
                if (hardware.MetadataFolder.Metadatas.Count > 0)
                {
                    SaveMetadata(metadata, enableState, displayName + " - Metadata ", sourceId.Port, true);
                }
                hardware.Save();

                //It does not make sense to enable motion detection on Body worn cameras...
                hardwareConfigurationService.DisableMotionDetection(camera.Id);

                // Runs after all saves, so the relations refer to stored devices. Failures here
                // are only logged and do not undo the add.
                SetRelatedDevices(hardware, camera, microphone, metadata);

                // Reloads the SDK's cached configuration so that later Configuration.Instance
                // lookups see the new hardware and devices.
                VideoOS.Platform.SDK.Environment.ReloadConfiguration(EnvironmentManager.Instance.CurrentSite);

            }));
        }

        public Task UpdateSourceAsync(
            SourceId sourceId, 
            string displayName, 
            string groupName,
            bool enableState)
        {
            // Shares the same process-wide cool-down as AddSourceAsync, so adds and updates are
            // spaced at least eight seconds apart.
            WaitForHardwareCoolDown();
            return Task.Run(new Action(() => 
            {
                if(sourceId.Port > 0) { throw new NotImplementedException("Port numbers higher than 0 is not supported"); }
                RecordingServer recordingServer = GetRecordingServer();

                // Finds the hardware by driver and by address host equal to sourceId.Id. Throws
                // DriverManagementException when there is no match.
                Hardware hardware = GetHardware(recordingServer, sourceId);
                hardware.Name = displayName;
                hardware.Enabled = enableState;

                GetDevices(sourceId, out Camera camera, out Microphone microphone, out Metadata metadata);

                // Passes each device's current Enabled value back in. An update renames the
                // devices but changes only the hardware's enabled state.
                SaveCamera(camera, camera.Enabled, displayName + " - Camera ", sourceId.Port, true);
                SaveMicrophone(microphone, microphone.Enabled, displayName + " - Microphone ", sourceId.Port, true);
                if (hardware.MetadataFolder.Metadatas.Count > 0)
                {
                    SaveMetadata(metadata, metadata.Enabled, displayName + " - Metadata ", sourceId.Port, true);
                }
                hardware.Save();
                VideoOS.Platform.SDK.Environment.ReloadConfiguration(EnvironmentManager.Instance.CurrentSite);
            }));
        }

        public Task<IEnumerable<SourceId>> GetSourcesAsync()
        {
            // Collects a SourceId for every hardware entry whose driver matches
            // Constants.DriverId. Each one is parsed from the hardware address by the factory.
            return Task.Run<IEnumerable<SourceId>>(() =>
            {
                var result = new List<SourceId>();

                RecordingServer recordingServer = GetRecordingServer();

                Log.Debug("Identified recording server " + recordingServer.DisplayName);

                IUserSourceIdFactory userSourceIdFactory = new UserSourceIdFactory();

                foreach (var hw in recordingServer.HardwareFolder.Hardwares.Where(x => CompareDriver(x.HardwareDriverPath, Constants.DriverId)))
                {
                    result.Add(userSourceIdFactory.ParseFromUrl(hw.Address));
                }

                return result;
            });
        }

        public Task RemoveAllHardwareAsync()
        {
            return Task.Run(() => 
            {
                RecordingServer recordingServer = GetRecordingServer();

                // Deletions run one at a time. Each delete task is waited for before the next
                // starts, and an Error state stops the loop with an exception.
                foreach (var hardware in recordingServer.HardwareFolder.Hardwares.Where(x => CompareDriver(x.HardwareDriverPath, Constants.DriverId)))
                {
                    ServerTask serverTask = recordingServer.HardwareFolder.DeleteHardware(hardware.Path);
                    WaitForTask(serverTask);
                }

                // Recursively deletes the recording data directory and creates it again empty.
                // Directory.Delete throws if the directory does not exist, and then no directory
                // is created.
                System.IO.Directory.Delete(Constants.RecordingDataDirectory, true);
                System.IO.Directory.CreateDirectory(Constants.RecordingDataDirectory);
            });
        }

        public Task<bool> IsSourceEnabledAsync(SourceId sourceId)
        {
            // Reads the stored Enabled flag of the hardware itself, not of its individual devices.
            return Task.Run(() =>
            {
                RecordingServer recordingServer = GetRecordingServer();

                Hardware hardware = GetHardware(recordingServer, sourceId);

                return hardware.Enabled;
            });
        }

        public Task RemoveSourceAsync(SourceId sourceId)
        {
            throw new NotImplementedException();
        }

        public Task SetEnableStateAsync(SourceId sourceId, bool enable)
        {
            return Task.Run(() =>
            {
                RecordingServer recordingServer = GetRecordingServer();

                Hardware hardware = GetHardware(recordingServer, sourceId);
                // Only the hardware's enabled flag changes. No configuration reload follows,
                // unlike in AddSourceAsync and UpdateSourceAsync.
                hardware.Enabled = enable;
                hardware.Save();
            });
        }

        public Task<Item> GetHardwareForSourceAsync(SourceId sourceId)
        {
            // Runs synchronously on the caller's thread. The returned task is already completed,
            // and lookup failures throw directly instead of faulting the task.
            RecordingServer recordingServer = GetRecordingServer();

            Hardware hardware = GetHardware(recordingServer, sourceId);

            // Converts the configuration-API hardware Id to a Guid and fetches the matching
            // platform Item of Kind.Hardware.
            return Task.FromResult(Configuration.Instance.GetItem(new Guid(hardware.Id), Kind.Hardware));
        }

        public Task<Item> GetCameraForSourceAsync(SourceId sourceId)
        {
            // Only the camera is needed. The microphone and metadata results are discarded.
            GetDevices(sourceId, out Camera camera, out Microphone _, out Metadata _);
            return Task.FromResult(Configuration.Instance.GetItem(new Guid(camera.Id), Kind.Camera));
        }

        public void GetDevices(SourceId sourceId, out Camera camera, out Microphone microphone, out Metadata metadata)
        {
            // Uses a new finder rather than the shared field, so it can be called on its own from
            // outside this class.
            RecordingServer recordingServer = new XProtectItemFinder().GetLocalRecordingServer();
            if (recordingServer is null) { throw new DriverManagementException("No local recording server found"); }
            GetDevices(recordingServer, sourceId, out camera, out microphone, out metadata);
        }

        public void GetCamera(SourceId sourceId, out Camera camera)
        {
            RecordingServer recordingServer = new XProtectItemFinder().GetLocalRecordingServer();
            if (recordingServer is null) { throw new DriverManagementException("No local recording server found"); }
            GetCamera(recordingServer, sourceId, out camera);
        }

        private RecordingServer GetRecordingServer()
        {
            // Every lookup and change in this class resolves the recording server through this
            // shared finder.
            RecordingServer recordingServer = xProtectItemFinder.GetLocalRecordingServer();
            if (recordingServer is null)
            {
                throw new DriverManagementException("Could not find recording server");
            }
            return recordingServer;
        }

        private void SetRelatedDevices(Hardware hardware, Camera camera, Microphone microphone, Metadata metadata)
        {
            try
            {
                // Links the microphone to the camera by camera Id and microphone path. Any
                // exception is logged and swallowed, so a missing relation never fails the add.
                hardwareConfigurationService.SetRelatedDevice(camera.Id, microphone.Path);
            }
            catch (Exception)
            {
                Log.Error("Could not create mic/camera relation");
            }
            
            // Tries the metadata relation only when a metadata device exists, matching the null
            // metadata returned by GetDevices.
            if (hardware.MetadataFolder.Metadatas.Count > 0)
            {
                try
                {
                    hardwareConfigurationService.SetRelatedDevice(camera.Id, metadata.Path);
                }
                catch (Exception)
                {
                    Log.Error("Could not create metadata/camera relation");
                }
            }
        }

        private void AddDevicesToFolder(
            string groupName, 
            Camera camera, 
            Microphone microphone, 
            Metadata metadata)
        {
            // Gets the named camera group, creating it if needed. The camera is added only if no
            // member has the same Id, so calling again does not add it twice.
            CameraGroup cameraFolder = GetCameraGroup(groupName);
            if (cameraFolder.CameraFolder.Cameras.Where(i => i.Id == camera.Id).Count() == 0)
            {
                cameraFolder.CameraFolder.AddDeviceGroupMember(camera.Path); 
            }

            MicrophoneGroup microphoneFolder = GetMicrophoneGroup(groupName);
            if (microphoneFolder.MicrophoneFolder.Microphones.Where(i => i.Id == microphone.Id).Count() == 0)
            {
                microphoneFolder.MicrophoneFolder.AddDeviceGroupMember(microphone.Path); 
            }

            // The metadata group is looked up, and created if missing, even when metadata is null.
            // Only the membership step is skipped in that case.
            MetadataGroup metadataFolder = GetMetadataGroup(groupName);
            if (metadata != null && metadataFolder.MetadataFolder.Metadatas.Where(i => i.Id == metadata.Id).Count() == 0)
            {
                metadataFolder.MetadataFolder.AddDeviceGroupMember(metadata.Path); 
            }
        }

        private void GetCamera(RecordingServer recordingServer, SourceId sourceId, out Camera camera)
        {
            IUserSourceIdFactory userSourceIdFactory = new UserSourceIdFactory();

            // Unlike GetHardware, this matches a lowercased driver path containing
            // Constants.DriverId, plus a SourceId parsed from the lowercased address that equals
            // sourceId.
            Hardware hardware =  
                recordingServer.HardwareFolder.Hardwares
                    .Where(x => x.HardwareDriverPath.ToLower().Contains(Constants.DriverId) && userSourceIdFactory.ParseFromUrl(x.Address.ToLower()).Equals(sourceId))
                    .FirstOrDefault();

            // When no hardware matches, the null-conditional yields null, and the check below
            // reports it as a missing camera.
            camera =
                hardware?.CameraFolder.Cameras
                    .Where(i => hardwareConfigurationService.GetDeviceDriverId(i.Id).Contains(Constants.VideoPlayback.ToString()))
                    .FirstOrDefault();

            if (camera == null)
            {
                throw new DriverManagementException($"Could not find camera for source: '{sourceId}'");
            }
        }

        private void GetDevices(
            RecordingServer recordingServer, 
            SourceId sourceId, 
            out Camera camera,
            out Microphone microphone,
            out Metadata metadata)
        {
            IUserSourceIdFactory userSourceIdFactory = new UserSourceIdFactory();

            // Same match as in GetCamera: the driver path must contain the driver id, and the
            // parsed address must equal sourceId. The first match wins.
            Hardware hardware =  
                recordingServer.HardwareFolder.Hardwares
                    .Where(x => x.HardwareDriverPath.ToLower().Contains(Constants.DriverId) && userSourceIdFactory.ParseFromUrl(x.Address.ToLower()).Equals(sourceId))
                    .FirstOrDefault();

            if (hardware == null)
            {
                throw new DriverManagementException($"Could not find hardware for source: '{sourceId}'");
            }

            // The camera is the first one whose device driver id contains the VideoPlayback value
            // as text. With no such camera, camera stays null without an exception.
            camera =  
                hardware.CameraFolder.Cameras
                    .Where(i => hardwareConfigurationService.GetDeviceDriverId(i.Id).Contains(Constants.VideoPlayback.ToString()))
                    .FirstOrDefault();

            // The microphone is chosen the same way, using AudioPlayback. It may also be null.
            microphone = 
                hardware.MicrophoneFolder.Microphones.
                    Where(i => hardwareConfigurationService.GetDeviceDriverId(i.Id).Contains(Constants.AudioPlayback.ToString()))
                    .FirstOrDefault();

            // Metadata is optional. An empty metadata folder gives null, and callers check the
            // folder count before using it.
            if (hardware.MetadataFolder.Metadatas.Count > 0)
            {
                metadata = hardware.MetadataFolder.Metadatas
                    .Where(i => hardwareConfigurationService.GetDeviceDriverId(i.Id).Contains(Constants.MetadataPlayback.ToString()))
                    .FirstOrDefault();
            }
            else
            {
                metadata = null;
            }
        }

        private void WaitForTask(ServerTask task)
        {
            // Unlike the loop in AddSourceAsync, this refreshes the state before sleeping and has
            // no deadline. It returns once the task reaches Error, Success or Completed.
            while (task.State != StateEnum.Error && task.State != StateEnum.Success && task.State != StateEnum.Completed)
            {
                task.UpdateState();
                Thread.Sleep(TimeSpan.FromMilliseconds(1000));
            }

            // Error becomes a DriverManagementException that carries the server's error text.
            // Success and Completed return normally.
            if (task.State == StateEnum.Error)
            {
                throw new DriverManagementException("Error WaitForTask: " + task.ErrorText);
            }

            return;
        }

        private Hardware GetHardware(RecordingServer recordingServer, SourceId sourceId)
        {
            // Matches the host of the hardware address to sourceId.Id, case-insensitively. A port
            // in the address does not take part in the match.
            Hardware hardware =
                recordingServer.HardwareFolder.Hardwares
                    .Where(x =>
                        CompareDriver(x.HardwareDriverPath, Constants.DriverId) &&
                        CompareAddress(x.Address, sourceId.Id))
                    .FirstOrDefault();

            if (hardware == null) 
            { 
                throw new DriverManagementException($"Could not find hardware for source: '{sourceId}'"); 
            }

            return hardware;
        }

        private void WaitForHardwareCoolDown()
        {
            // The sleep happens inside the lock, so concurrent callers queue up, and each one
            // waits for the cool-down measured from the previous caller.
            lock (hardwareChangedTimeLock)
            {
                var elapsedSinceHardwareChange = DateTime.UtcNow - hardwareChangedTime;

                // If the last change was 3 seconds ago, the wait is 8 − 3 = 5 seconds. If it was
                // 10 seconds ago, the result is negative and there is no sleep.
                var waitTime = hardwareCoolDown.Subtract(elapsedSinceHardwareChange);

                if (waitTime.Ticks > 0) { Thread.Sleep(waitTime); }

                // Records the time after any wait. The next caller's cool-down is measured from
                // this moment, not from when the hardware change finishes.
                hardwareChangedTime = DateTime.UtcNow;
            }
        }

        private void SaveCamera(Camera camera, bool enableState, string displayName, int port, bool enableRecording)
        {
            // The device number is one-based: port 0 gives suffix "1".
            string cameraName = displayName + (port + 1).ToString();
            SaveCamera(camera, enableState, cameraName, enableRecording);
        }

        private void SaveCamera(Camera camera, bool enableState, string cameraName, bool enableRecording)
        {
            camera.Name = cameraName;
            camera.Enabled = enableState;
            camera.RecordingEnabled = enableRecording;
            // Edge storage is always switched off here. The same holds for microphones and
            // metadata in the overloads below.
            camera.EdgeStorageEnabled = false;
            camera.Save();
        }

        private void SaveMicrophone(Microphone microphone, bool enableState, string displayName, int port, bool enableRecording)
        {
            string microphoneName = displayName + (port + 1).ToString();
            SaveMicrophone(microphone, enableState, microphoneName, enableRecording);
        }

        private void SaveMicrophone(Microphone microphone, bool enableState, string microphoneName, bool enableRecording)
        {
            microphone.Name = microphoneName;
            microphone.Enabled = enableState;
            microphone.RecordingEnabled = enableRecording;
            microphone.EdgeStorageEnabled = false;
            microphone.Save();
        }

        private void SaveMetadata(Metadata metadata, bool enableState, string displayName, int port, bool enableRecording)
        {
            string metadataName = displayName + (port + 1).ToString();
            SaveMetadata(metadata, enableState, metadataName, enableRecording);
        }

        private void SaveMetadata(Metadata metadata, bool enableState, string metadataName, bool enableRecording)
        {
            metadata.Name = metadataName;
            metadata.Enabled = enableState;
            metadata.RecordingEnabled = enableRecording;
            metadata.EdgeStorageEnabled = false;
            metadata.Save();
        }

        /// <summary>
        /// Every group helper builds a new ManagementServer from the master site. They fail with
        /// DriverManagementException when no master site is set.
        /// </summary>
        private CameraGroup GetCameraGroup(string groupName)
        {
            if (EnvironmentManager.Instance.MasterSite == null) { throw new DriverManagementException("No master site found"); }
            ManagementServer managementServer = new ManagementServer(EnvironmentManager.Instance.MasterSite); 
            // Group names match case-insensitively, so "Patrol" finds an existing "patrol" group
            // instead of creating a second one.
            CameraGroup foundGroup = managementServer.CameraGroupFolder.CameraGroups.Where(x => x.Name.Equals( groupName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (foundGroup == null)
            {
                // Passes groupName as both arguments to AddDeviceGroup, then waits for the server
                // task. The new group is opened from the path the task returns.
                ServerTask task = managementServer.CameraGroupFolder.AddDeviceGroup(groupName, groupName);
                WaitForTask(task);
                foundGroup = new CameraGroup(EnvironmentManager.Instance.MasterSite.ServerId, task.Path);
            }

            return foundGroup;
        }

        private MicrophoneGroup GetMicrophoneGroup(string groupName)
        {
            if (EnvironmentManager.Instance.MasterSite == null) { throw new DriverManagementException("No master site found"); }
            ManagementServer managementServer = new ManagementServer(EnvironmentManager.Instance.MasterSite); 
            MicrophoneGroup foundGroup = managementServer.MicrophoneGroupFolder.MicrophoneGroups.Where(x => x.Name.Equals(groupName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (foundGroup == null)
            {
                // Same get-or-create flow as GetCameraGroup, applied to microphone groups.
                ServerTask task = managementServer.MicrophoneGroupFolder.AddDeviceGroup(groupName, groupName);
                WaitForTask(task);
                foundGroup = new MicrophoneGroup(EnvironmentManager.Instance.MasterSite.ServerId, task.Path);
            }

            return foundGroup;
        }

        private MetadataGroup GetMetadataGroup(string groupName)
        {
            if (EnvironmentManager.Instance.MasterSite == null) { throw new DriverManagementException("No master site found"); }
            ManagementServer managementServer = new ManagementServer(EnvironmentManager.Instance.MasterSite); 
            MetadataGroup foundGroup = managementServer.MetadataGroupFolder.MetadataGroups.Where(x => x.Name.Equals(groupName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (foundGroup == null)
            {
                // Same get-or-create flow as GetCameraGroup, applied to metadata groups.
                ServerTask task = managementServer.MetadataGroupFolder.AddDeviceGroup(groupName, groupName);
                WaitForTask(task);
                foundGroup = new MetadataGroup(EnvironmentManager.Instance.MasterSite.ServerId, task.Path);
            }

            return foundGroup;
        }

        /// <summary>
        /// Removes everything up to and including the first '[', trims trailing ']', then compares
        /// case-insensitively. "HardwareDriver[abc]" becomes "abc". Without a '[', IndexOf gives
        /// -1, so nothing is removed.
        /// </summary>
        private bool CompareDriver(string milestoneDriverPath, string driverGuid)
        {
            //Milestone drivers have paths like this: "HardwareDriver[myDriverName_466c6c20-4454-4154-4144-500500000000]"
            return milestoneDriverPath.Remove(0, milestoneDriverPath.IndexOf('[') + 1).TrimEnd(new[] {']' }).Equals(driverGuid, StringComparison.OrdinalIgnoreCase);
        }

        private bool CompareAddress(string milestoneAddress, string sourceId)
        {
            // The address must be an absolute URI. A malformed address makes the Uri constructor
            // throw UriFormatException, which stops the whole hardware search.
            Uri uri = new Uri(milestoneAddress);
            return uri.Host.Equals(sourceId, StringComparison.OrdinalIgnoreCase);
        }
    }
}
