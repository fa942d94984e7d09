/*
 * Transfers recorded media clips to the video management server by driving the platform's remote
 * retrieval tasks, one task per enabled device of the source. TransferMediaClipAsync loads the
 * recording and checks the clip in a fixed order. TransferJobToDriver then verifies the clip
 * against the local data store, opens one retrieval session, and adds tasks for video, audio and
 * metadata as they apply. Each task is polled until it finishes, fails or stalls, and any failed
 * task throws. Only after all tasks succeed does SetComplete reread the local store and mark the
 * clip complete, unless the driver recorded an error status. Metadata is written as a bookmark.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.ApplicationTracking;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Recording;
using Telvonex.BodyWornCamera.Util;
using Telvonex.BodyWornCameraService.Management;
using Telvonex.LoggerRegistryConfig;
using MediaInfo;
using VideoOS.Platform.SDK.RemoteRetrievalTasks;

namespace Telvonex.BodyWornCameraService.Transfer
{
    /// <summary>
    /// Wrapper for RetrievalTaskManager
    /// </summary>
    internal class RecordingTransferer : IRecordingTransferer
    {
        private readonly IRecordingDataStore recordingDataStore;
        /// <summary>
        /// How long a running task may show an unchanged completion percentage before
        /// WaitWhileInProgress stops waiting.
        /// </summary>
        private readonly TimeSpan taskProgressTimeout = TimeSpan.FromSeconds(60);

        public RecordingTransferer(IRecordingDataStore recordingDataStore)
        {
            this.recordingDataStore = recordingDataStore;
        }

        public async Task<bool> IsSourceReadyAsync(SourceId sourceId, CancellationToken ct)
        {
            // A new DriverManagement is created per call; this class keeps no device state.
            IDriverManagement driverManagement = new DriverManagement();
            return await driverManagement.IsSourceEnabledAsync(sourceId);
        }

        public async Task<bool> TryActivateSourceAsync(SourceId sourceId, CancellationToken ct = default(CancellationToken))
        {
            try
            {
                IDriverManagement driverManagement = new DriverManagement();
                // Enables the source, then queries it again, so the result reflects what the
                // driver reports after the request; an exception from either call becomes false.
                await driverManagement.SetEnableStateAsync(sourceId, true);
                return await driverManagement.IsSourceEnabledAsync(sourceId);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task TransferMediaClipAsync(SourceId sourceId, RecordingId recordingId, DateTime startTime, MediaTypeFlag mediaTypes, CancellationToken ct)
        {
            // The whole transfer, including the blocking polling waits, runs inside one started
            // task; its exceptions surface when the returned task is awaited.
            return Task.Factory.StartNew(() =>
            {
                var recordingData = this.recordingDataStore.Load(recordingId);

                MediaClip mediaClip = recordingData.GetMediaClip(mediaTypes, startTime);

                if (mediaClip == null)     // can be null
                {
                    Log.Error("Media clip not found: " + startTime.ToLogFormat() + " " + $"(source: {sourceId} MediaType: {mediaTypes})");
                    throw new RecordingTransfererException("Media clip not found");
                }
                else
                {
                    Log.Debug($"Found media clip to transfer at {startTime.ToLogFormat()}: {mediaClip}");
                }

                // The checks run in this order, so a negative duration or a too-old recording is
                // rejected even when the clip is already complete.
                if (mediaClip.Duration.Ticks < 0)
                {
                    throw new ArgumentException("Cannot transfer recording with negative duration");
                }

                // Age is measured from the recording's start, not the clip's, and the
                // CorruptRecording error type lets callers tell this case apart.
                if (DateTime.UtcNow - recordingData.StartTimeUtc > Constants.MaxRecordingAge)
                {
                    throw new RecordingTransfererException("Recording too old", ErrorType.CorruptRecording);
                }

                if (mediaClip.IsComplete)
                {
                    //This should not happen...
                    Log.Debug("Recording file already uploaded: " + mediaClip + ". ");
                    return;
                }
                // A clip whose end lies after the current UTC time is refused with the
                // TimeInFuture error type before any task is created.
                if (mediaClip.EndTimeUtc > DateTime.UtcNow)
                {
                    throw new RecordingTransfererException($"Time ({mediaClip.EndTimeUtc}) (UTC) of recording \"{recordingId}\" " + "is in the future.", ErrorType.TimeInFuture);
                }

                TransferJobToDriver(sourceId, recordingId, mediaClip, ct);

                // Reached only when every added task finished, because a failing task throws out
                // of TransferJobToDriver first.
                SetComplete(recordingId, mediaClip);

            }, TaskCreationOptions.None);
        }

        public Task WriteMetadataAsync(SourceId sourceId, RecordingId recordingId, SystemMode systemMode, DateTime startTime, DateTime stopTime, PropertyCollection propertyCollection)
        {
            var service = (IBookmarkService)new BookmarkService(systemMode);
            // The bookmark spans the given start and stop times on the source.
            return service.CreateBookmarkAsync(startTime, stopTime, sourceId, propertyCollection);
        }

        private void TransferJobToDriver(SourceId sourceId, RecordingId recordingId, MediaClip mediaClip, CancellationToken ct)
        {
            //Verify media file is found in local datastore
            VerifyRecordingClip(sourceId, mediaClip);

            //Get device IDs for driver
            IDriverManagement driverManagement = new DriverManagement();


            // One session serves all devices of the clip; leaving the block disposes the manager
            // and disconnects it, even when a task throws.
            using (var manager = new TaskManagerService())
            {
                manager.StartRetrieveSession();
                driverManagement.GetDevices(sourceId, out var videoDevice, out var audioDevice, out var metadataDevice);

                // A device is added only when it is enabled and the clip includes its media type.
                // Tasks run one after another, and each is waited on before the next is created.
                if (videoDevice.Enabled && mediaClip.MediaTypes.HasFlag(MediaTypeFlag.Video))
                {
                    Log.Debug("Start Video retrieve job " + videoDevice.Name + " cameraId " + videoDevice.Id + " clipToTransfer " + mediaClip.StartTimeUtc.ToLogFormat() + " with End time " + mediaClip.EndTimeUtc.ToLogFormat());
                    AddTask(manager, videoDevice.Id, mediaClip, videoDevice.Name, ct);
                }

                // Audio also requires the file to contain an audio track, so a file without audio
                // does not get an audio task even when the audio flag is set.
                if (audioDevice.Enabled && mediaClip.MediaTypes.HasFlag(MediaTypeFlag.Audio) && HasAudioTrack(mediaClip.FileLocation))
                {
                    Log.Debug("Start Audio retrieve job " + audioDevice.Name + " microphoneId " + audioDevice.Id + " with start time " + mediaClip.StartTimeUtc.ToLogFormat() + " with End time " + mediaClip.EndTimeUtc.ToLogFormat());
                    AddTask(manager, audioDevice.Id, mediaClip, audioDevice.Name, ct);
                }

                // Only the metadata device is checked for null before use.
                if (metadataDevice != null && metadataDevice.Enabled && mediaClip.MediaTypes.HasFlag(MediaTypeFlag.Metadata))
                {
                    Log.Debug("Start Metadata retrieve job " + metadataDevice.Name + " metadataId " + metadataDevice.Id + " with start time " + mediaClip.StartTimeUtc.ToLogFormat() + " with End time " + mediaClip.EndTimeUtc.ToLogFormat());
                    AddTask(manager, metadataDevice.Id, mediaClip, metadataDevice.Name, ct);
                }
            }
        }

        private void AddTask(ITaskManagerService manager, string id, MediaClip mediaClip, string name, CancellationToken ct)
        {
            // Device Ids are strings that must parse as GUIDs, otherwise new Guid throws a
            // FormatException.
            if (!CreateTask(manager, new Guid(id), mediaClip.StartTimeUtc, mediaClip.EndTimeUtc, name, mediaClip, ct))
            {
                Log.Error($"Failed state for {name} transfer task: {mediaClip}");
                throw new RecordingTransfererException("Task failed (" + name + ")", ErrorType.TaskFailure);
            }
        }

        private void VerifyRecordingClip(SourceId sourceId, MediaClip mediaClip)
        {
            // Opens a fresh store on the local recording data directory rather than the injected
            // store, so the check compares against what is recorded there.
            IRecordingDataStore recordingDataLocalStore = new LocalRecordingDataStore(Constants.RecordingDataDirectory);
            var targetClip = recordingDataLocalStore.FindMediaClip(sourceId, mediaClip.StartTimeUtc, mediaClip.MediaTypes);
            if (targetClip == null)
            {
                Log.Error($"Media clip not found: {mediaClip}");
                throw new RecordingTransfererException("Media clip not found");
            }
            if (!File.Exists(targetClip.FileLocation))
            {
                Log.Error("File does not exist : Filepath :" + mediaClip.FileLocation + " " + mediaClip.StartTimeUtc.ToLogFormat() +
                                    " " + $"(source: {sourceId} type {mediaClip.MediaTypes})");
                throw new RecordingTransfererException("File does not exist");
            }
            // The clip found by source, start time and media types must also equal the clip being
            // transferred, as judged by MediaClip.Equals.
            if (!targetClip.Equals(mediaClip))
            {
                Log.Error($"Media clip not matching expected clip: (Clip: {mediaClip} Found: {targetClip}");
                throw new RecordingTransfererException("Media clip mismatch");
            }
        }

        private bool HasAudioTrack(string filePath)
        {
            try
            {
                var mediaInfo = new MediaInfo.MediaInfoWrapper(filePath, null);
                // A successful parse with at least one audio channel means the file has audio; a
                // failed parse returns false.
                if (mediaInfo.Success && mediaInfo.AudioChannels > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                TrackerFactory.Instance.TrackError("Error when checking for audio track", e);
                // When inspection throws, the error is tracked and audio is assumed present, so
                // the audio task is still attempted.
                return true;
            }
        }

        private bool CreateTask(ITaskManagerService manager, Guid deviceId, DateTime start, DateTime end, string name, MediaClip mediaClip, CancellationToken ct)
        {
            // Retrieve creates the task on the server, and the checks below follow it from
            // Inactive through InProgress to Finished.
            var task = manager.Retrieve(deviceId, start, end);

            try
            {
                if (task.State == TaskState.Inactive)
                {
                    WaitWhileInactive(task, ct);
                }

                if (task.State == TaskState.InProgress)
                {
                    WaitWhileInProgress(task, ct);
                }

                // Any state other than Finished after waiting counts as failure, including a task
                // still InProgress after WaitWhileInProgress gave up on a stall.
                if (task.State != TaskState.Finished)
                {
                    Log.Error($"Failed state {task.State} for transfer task : {mediaClip}");
                    return false;
                }
            }
            finally
            {
                // The finally block runs on success, on failure and on exceptions from the waits.
                // A task still Inactive, for example after the activation timeout or cancellation,
                // is stopped and refreshed. Tasks in Complete, Error or Finished are then cleaned
                // up on the server, while tasks left InProgress stay there.
                if (task.State == TaskState.Inactive)
                {
                    task.Stop();
                    task.Refresh();
                }

                if (task.State == TaskState.Finished)
                {
                    Log.Debug("Task complete for " + task.DeviceName);
                }

                if (task.State == TaskState.Complete || task.State == TaskState.Error || task.State == TaskState.Finished)
                {
                    task.Cleanup();
                }
            }

            return true;
        }

        private void WaitWhileInactive(RetrievalTask task, CancellationToken ct)
        {
            var inactiveTimer = Stopwatch.StartNew();
            // A first one-second pause and refresh give the server time to start the task before
            // the loop begins.
            ct.WaitHandle.WaitOne(TimeSpan.FromSeconds(1));
            task.Refresh();
            while (task.State == TaskState.Inactive)
            {
                Log.Debug("Wait while Inactive state " + task.State.ToString() + " PercentCompleted " + task.PercentCompleted.ToString()
                    + " Creation Time  " + task.CreationTime.ToString() + " NAME " + task.DeviceName);
                // Waits up to 10 seconds and returns early if cancellation is signalled; the next
                // line then throws on cancellation before refreshing.
                ct.WaitHandle.WaitOne(TimeSpan.FromSeconds(10));
                ct.ThrowIfCancellationRequested();
                task.Refresh();
                // The timeout is checked after each refresh. Example: refreshes come at about 1,
                // 11, 21 … 61 seconds, and the one at about 61 seconds exceeds 60000 ms and throws
                // Timeout.
                if (inactiveTimer.ElapsedMilliseconds > 60000)
                {
                    throw new RecordingTransfererException("Timeout while activating " + task.DeviceName +
                                                      " ", ErrorType.Timeout);
                }
            }
        }

        private void WaitWhileInProgress(RetrievalTask task, CancellationToken ct)
        {
            var progressTimer = Stopwatch.StartNew();
            var progressHolder = task.PercentCompleted;
            while (task.State == TaskState.InProgress)
            {
                Log.Debug("Wait while InProgress " + task.DeviceName + " state " + task.State.ToString() + " PercentCompleted "
                    + task.PercentCompleted.ToString() + " Creation Time  " + task.CreationTime.ToString());

                // The stall timer restarts whenever the percentage changes. Example: if
                // PercentCompleted stays at 40 for more than 60 seconds, the method returns with
                // the task still InProgress and CreateTask reports failure.
                if (progressHolder != task.PercentCompleted)
                {
                    progressTimer.Restart();
                    progressHolder = task.PercentCompleted;
                }
                else if (progressTimer.Elapsed > taskProgressTimeout)
                {
                    Log.Debug($"Timeout, no progress on transfer for {taskProgressTimeout.TotalSeconds} " + "seconds, stop waiting");
                    return;
                }

                ct.WaitHandle.WaitOne(TimeSpan.FromSeconds(1));
                ct.ThrowIfCancellationRequested();
                task.Refresh();
            }
        }

        private void SetComplete(RecordingId recordingId, MediaClip mediaClip)
        {
            IRecordingDataStore recordingDataStore = new LocalRecordingDataStore(Constants.RecordingDataDirectory);
            // Reloads the recording from the local data directory to read the statuses the driver
            // wrote during the transfer, matching the clip with Equals.
            var diskClip = recordingDataStore.Load(recordingId).MediaClipList.FirstOrDefault(m => m.Equals(mediaClip));

            // IsError marks a driver-side failure even though every task finished; the three
            // statuses are logged before throwing, and the clip stays incomplete.
            if (diskClip.IsError)
            {
                var status = $"Video: {diskClip.VideoStatus} Audio: {diskClip.AudioStatus}" +
                    $" Metadata: {diskClip.MetadataStatus}";
                Log.Error($"Task returned success - but an error occurred (status {status}): {mediaClip}");
                throw new RecordingTransfererException("Transfer error occurred in driver");
            }

            // Marks completion through this local store instance rather than the injected one.
            recordingDataStore.SetComplete(mediaClip);
        }
    }
}
