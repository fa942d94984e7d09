/*
 * Handles the HTTP callbacks of a body-worn camera offload protocol and turns them into VMS
 * sources, stored recording data and media transfers. A client first calls
 * AuthenticationCallbackAsync to get a short-lived token. The user, device, camera, recording,
 * metadata and capability callbacks then check that token through IsRequestAuthenticated. User and
 * device callbacks record names in local stores and, depending on SystemMode, add or update VMS
 * hardware. For each recording, AddContainerCallbackAsync creates the recording data and its
 * metadata clip, UploadRecordingCallbackAsync saves and transfers each Matroska file,
 * AddMetadataCallbackAsync writes bookmarks, and TreeDoneAsync finalizes the container. Failures
 * are collected per recording in recordingErrors and summarized by Error, while two semaphores cap
 * concurrent uploads and transfers.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using Telvonex.BodyWorn.Swift.SwiftInterfaces;
using Telvonex.BodyWornCamera.ItemStore;
using Telvonex.BodyWornCamera.Persistance;
using Telvonex.BodyWornCamera.Recording;
using Telvonex.BodyWornCameraService.Swift.Metadata;
using Telvonex.BodyWornCameraService.Management;
using Telvonex.BodyWornCameraService.Transfer;
using Telvonex.BodyWornCameraService.Util;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Web;
using Telvonex.BodyWorn.Swift.SwiftCore;
using Telvonex.BodyWorn.Swift.SwiftStreaming;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.User;
using Telvonex.BodyWornCameraService.Properties;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.Persistence;
using Telvonex.OptimizerCommon.Util;
using Telvonex.ApplicationTracking;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;
using MediaInfo;
using Telvonex.BodyWornCameraService.Swift.Capabilities;
using Newtonsoft.Json;
using IRecordingTransferer = Telvonex.BodyWornCameraService.Transfer.IRecordingTransferer;
using PasswordGenerator = Telvonex.BodyWornCamera.Util.PasswordGenerator;
using RecordingTransferer = Telvonex.BodyWornCameraService.Transfer.RecordingTransferer;
using FileRecordingTransferer = Telvonex.BodyWornCameraService.Transfer.FileRecordingTransferer;

namespace Telvonex.BodyWornCameraService.Swift
{
    /// <summary>
    /// One instance serves concurrent requests, so shared state is guarded. recordingErrors and
    /// authTokenBuffer are locked on themselves, PendingTransferCount is guarded by
    /// pendingTransferLock, and media work is throttled by the two semaphores. Dispose releases
    /// only the semaphores.
    /// </summary>
    class BodyWornSwiftCallback : ISwiftCallBackHandler, IDisposable
    {
        /// <summary>
        /// Timeout for obtaining the lock. Let the request fail if timeout is exceeded.
        /// </summary>
        private readonly TimeSpan transferLimitTimeout = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Name lookups keyed by user id and by device id. The management callbacks write them, and
        /// CreatePropertyCollection reads them to label recordings.
        /// </summary>
        private readonly IItemStore<BodyWornUser> bodyWornUserStore;
        private readonly IItemStore<BodyWornDevice> bodyWornDeviceStore;
        /// <summary>
        /// Persistent per-recording state (source, properties, media clips and their status) under
        /// Constants.RecordingDataDirectory. Each callback reloads it by RecordingId instead of
        /// keeping a copy in this object.
        /// </summary>
        private readonly IRecordingDataStore recordingDataStore;
        private readonly IContainerMetadataService containerMetadataService;
        private readonly IEvidenceLockService evidenceLockService;
        /// <summary>
        /// Mode, alarm, category and offload settings read by the callbacks. The constructor
        /// replaces an Unset SystemMode with UserCentric.
        /// </summary>
        private readonly SystemSettings systemSettings;

        /// <summary>
        /// uploadMediaClipSemaphore limits how many request bodies are written to disk at once.
        /// transferMediaClipSemaphore limits how many clips are pushed to the VMS at once. Both are
        /// waited on with transferLimitTimeout and released in finally blocks, so a failed upload
        /// or transfer does not keep its slot.
        /// </summary>
        private readonly SemaphoreSlim uploadMediaClipSemaphore;
        private readonly SemaphoreSlim transferMediaClipSemaphore;

        /// <summary>
        /// Errors per recording, locked on the dictionary itself. An entry appears on the first
        /// failure and its count grows on later ones. ClearErrorsForRecording removes it when the
        /// recording is finalized or flushed.
        /// </summary>
        private readonly Dictionary<RecordingId, SwiftErrorInfo> recordingErrors = new Dictionary<RecordingId, SwiftErrorInfo>();
        /// <summary>
        /// Service-wide flags, not tied to one recording. The latest user or device hardware update
        /// and the latest disk space check set or clear them, and Error reports them.
        /// </summary>
        private bool isSourceManagementError;
        private bool isLowDiskSpaceError;

        /// <summary>
        /// An issued token is accepted for one hour after its creation. UpdateAuthenticationTokens
        /// starts a new one once the newest is older than half of that.
        /// </summary>
        private readonly TimeSpan authTokenDuration = TimeSpan.FromHours(1);
        /// <summary>
        /// Holds at most two tokens, oldest first, each paired with a Stopwatch started when it was
        /// issued. Keeping the previous token lets a client that authenticated shortly before a
        /// rotation keep using its token until that token is an hour old.
        /// </summary>
        private readonly Queue<KeyValuePair<Stopwatch, string>> authTokenBuffer = new Queue<KeyValuePair<Stopwatch, string>>(); 

        /// <summary>
        /// Raised during authentication. Handlers fill in IsReady and Message to say whether
        /// recordings can be received, and a token is only issued when IsReady ends up true.
        /// </summary>
        public event EventHandler<ContentDestinationCheckEventArgs> OnContentDestinationCheck;

        /// <summary>
        /// Set from outside. While true, the container, upload, tree-done and metadata callbacks
        /// answer with success but store and transfer nothing, so a client can empty its queue.
        /// </summary>
        public bool IsFlushing { get; set; }
        /// <summary>
        /// Number of UploadRecordingCallbackAsync calls currently inside their try block. It is
        /// changed only under pendingTransferLock, so concurrent requests do not lose updates.
        /// </summary>
        public int PendingTransferCount { get; private set; }
        private readonly object pendingTransferLock = new object();

        /// <summary>
        /// Reduces all error state to one value, checked in a fixed priority order. Example: one
        /// recording at TransferError, another at ClockSyncError and the low disk flag set gives
        /// ClockSyncError, because it is tested before low disk space. With only TransferError
        /// entries the result is TransferError, as it is for any remaining entry whose type is not
        /// tested above.
        /// </summary>
        public SwiftError Error
        {
            get
            {
                lock (recordingErrors)
                {
                    if (recordingErrors.Values.Any(e => e.Error == SwiftError.DeviceNotFound))
                    {
                        return SwiftError.DeviceNotFound;
                    }
                    if (isSourceManagementError || recordingErrors.Values.Any(e => e.Error == SwiftError.SourceManagementError))
                    {
                        return SwiftError.SourceManagementError;
                    }
                    if (recordingErrors.Values.Any(e => e.Error == SwiftError.ClockSyncError))
                    {
                        return SwiftError.ClockSyncError;
                    }
                    if (isLowDiskSpaceError)
                    {
                        return SwiftError.LowDiskSpaceError;
                    }
                    if (recordingErrors.Values.Any(e => e.Error == SwiftError.CorruptRecordingError))
                    {
                        return SwiftError.CorruptRecordingError;
                    }
                    if (recordingErrors.Count > 0)
                    {
                        return SwiftError.TransferError;
                    }

                    return SwiftError.None;
                }
            }
        }

        public BodyWornSwiftCallback(SystemSettings systemSettings)
        {
            // The parallel transfer limit depends on the installed product version. A version that
            // parses and is at least 22.2 allows six; anything else, including an unparsable
            // string, allows one. For example "22.1" gives 1 and "23.1" gives 6. Uploads are
            // always capped at five.
            var productVersion = SystemInfoHelper.GetProductVersion();
            uploadMediaClipSemaphore = new SemaphoreSlim(5);
            transferMediaClipSemaphore = new SemaphoreSlim(Version.TryParse(productVersion, out var parsedVersion) && parsedVersion >= new Version(22, 2) ? 6 : 1);
            Log.Info($"Max parallel uploads: {uploadMediaClipSemaphore.CurrentCount} " +
                     $"Max parallel transfers: {transferMediaClipSemaphore.CurrentCount}");

            this.bodyWornUserStore = new BodyWornUserStore();
            this.bodyWornDeviceStore = new BodyWornDeviceStore();
            this.recordingDataStore = new LocalRecordingDataStore(Constants.RecordingDataDirectory);
            this.containerMetadataService = new ContainerMetadataService();
            this.evidenceLockService = new EvidenceLockService();
            this.systemSettings = systemSettings;

            // Unset falls back to UserCentric. Unknown stops construction with an exception, so no
            // callback object exists without a usable mode.
            if (systemSettings.SystemMode == SystemMode.Unset)
            {
                Log.Info("System mode is not set, defaulting to UserCentric mode.");
                this.systemSettings.SystemMode = SystemMode.UserCentric;
            }
            else if (systemSettings.SystemMode == SystemMode.Unknown)
            {
                throw new Exception("System mode must be set");
            }

            // Remove deprecated recording data
            // (need to purge media data after purging recordings, MIP object references may exist)
            try
            {
                // A purge failure is only tracked, so construction still completes.
                // PurgeUnusedMediaFiles keeps only files referenced by incomplete clips of the
                // recordings still stored, which is why it runs after complete recordings are
                // removed.
                recordingDataStore.PurgeCompleteRecordings();
                PurgeUnusedMediaFiles();
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackError("Recording Purge Error", ex);
            }
        }

        public ISwiftServerBindingConfiguration GetListenerHttpConfiguration()
        {
            // Always throws. No listener binding is produced by this class.
            throw new NotImplementedException("Use SwiftHttpConfiguration class instead");
        }

        public async Task<ISwiftConnectionFileInfo> GetConnectionFileAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct)
        {
            // Returns a new default SwiftConnectionFileInfo without checking a token or reading
            // the request.
            return new SwiftConnectionFileInfo();
        }

        /// <summary>
        /// Issues a token in three steps: compare the password, ask the content destination, then
        /// return the current token. Settings are reloaded through SystemSettingsService here
        /// instead of using the systemSettings field. When no encrypted secret is stored, the
        /// password is not compared.
        /// </summary>
        public Task<ISwiftAuthenticationResponse> AuthenticationCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct)
        {
            SystemSettings systemSettings = new SystemSettingsService().Load();

            if (systemSettings.EncSystemSecret != null)
            {
                var systemSecret = new StringProtector(false).Unprotect(systemSettings.EncSystemSecret);

                if (systemSecret != swiftMetadataDto.AuthenticationDto.Password)
                {
                    Log.Error("Unauthorized. BlobApiKey is incorrect.");
                    return Task.FromResult<ISwiftAuthenticationResponse>(new SwiftAuthenticationResponseDto()
                    {
                        HttpStatusCode = HttpStatusCode.Unauthorized,
                        Message = "Unauthorized"
                    });
                }
            }

            // Subscribers report readiness through the args. When nobody subscribes, IsReady keeps
            // whatever default the args class gives it.
            var contentDestinationCheckEventArgs = new ContentDestinationCheckEventArgs();
            OnContentDestinationCheck?.Invoke(this, contentDestinationCheckEventArgs);

            if (contentDestinationCheckEventArgs.IsReady)
            {
                string token;
                // Holding the buffer lock around both the rotation and the read stops another
                // request from enqueuing or dequeuing between them. Monitor locks are reentrant,
                // so the nested lock inside UpdateAuthenticationTokens does not block. Last() is
                // the newest token, which after rotation is at most half an hour old.
                lock (authTokenBuffer)
                {
                    UpdateAuthenticationTokens();
                    token = authTokenBuffer.Last().Value;
                }

                return Task.FromResult<ISwiftAuthenticationResponse>(new SwiftAuthenticationResponseDto()
                {
                    HttpStatusCode = HttpStatusCode.OK,
                    Message = $"Authentication successful.",
                    AuthenticationResponse = new SwiftAuthenticationDto() { Token = token, ApiPath = Constants.BodyWornApiPath },
                });
            }

            // Answered when IsReady is false: status 500 with the handler's message attached.
            return Task.FromResult<ISwiftAuthenticationResponse>(new SwiftAuthenticationResponseDto()
            {
                HttpStatusCode = HttpStatusCode.InternalServerError,
                Message = $"Content destination not ready. {contentDestinationCheckEventArgs.Message}",
            });
        }

        /// <summary>
        /// Records the user's name and active state. Outside DeviceCentric mode it then adds or
        /// updates VMS hardware keyed by the user id. The store is updated even when the hardware
        /// step is skipped or fails, so later recordings still get the user name as a property.
        /// </summary>
        public async Task<ISwiftResponseDto> UserManagementCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct)
        {
            if (!IsRequestAuthenticated(swiftMetadataDto, out ISwiftResponseDto swiftResponseDto))
            {
                return swiftResponseDto;
            }

            var userId = swiftMetadataDto.ContainerDto.UserId;
            var userName = HttpUtility.UrlDecode(swiftMetadataDto.ContainerDto.UserName);
            var IsActive = swiftMetadataDto.ContainerDto.IsActive;

            bodyWornUserStore.SetItem(userId, new BodyWornUser(userName, isEnabled: IsActive));

            Log.Debug($"User management callback - User: {userName} (Active: {IsActive})");

            if (systemSettings.SystemMode == SystemMode.DeviceCentric)
            {
                // Do not add hardware/camera in this mode, device only mode
                return SetSuccessfulResponseDto("User Management - OK");
            }

            bool addedHardware;
            try
            {
                // Add/update a source/hardware with driver to receive user data

                var hardwareName = string.Format(Constants.DefaultHardwareNameUser, userName);
                addedHardware = await AddOrUpdateSourceAsync(userId, hardwareName, IsActive);
                // A success clears the shared flag even if a different user or device failed
                // earlier, so Error reflects only the latest hardware update.
                isSourceManagementError = false;
            }
            catch (Exception ex)
            {
                // The alarm id joins id and decoded name with a dash; for example id "u7" and name
                // "Unit 4" give "u7-Unit 4".
                await SendAlarmFromExceptionAsync(userId + "-" + userName, ex);
                isSourceManagementError = true;
                return SetFailedResponseDto("Failed to add or update hardware for user: " + userName + " (" + userId + "). Exception: " + ex.Message, HttpStatusCode.InternalServerError, ex);
            }

            if (addedHardware)
            {
                return SetSuccessfulResponseDto("Added hardware for user: " + userName + " (" + userId + ")");
            }

            return SetSuccessfulResponseDto("Updated hardware for user: " + userName + " (" + userId + ")");
        }

        /// <summary>
        /// Counterpart of the user callback for cameras. The device id comes from
        /// ObjectDto.FileName and the name from ContainerDto.UserName. Hardware is added or updated
        /// in every mode except UserCentric. CreateSourceId later looks up containers by
        /// BwcSerialNumber, so a container only finds this hardware when its serial number equals
        /// the id registered here.
        /// </summary>
        public async Task<ISwiftResponseDto> DeviceManagementCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct)
        {
            if (!IsRequestAuthenticated(swiftMetadataDto, out ISwiftResponseDto swiftResponseDto))
            {
                return swiftResponseDto; 
            }

            var deviceId = swiftMetadataDto.ObjectDto.FileName;
            var deviceName = HttpUtility.UrlDecode(swiftMetadataDto.ContainerDto.UserName);
            var IsActive = swiftMetadataDto.ContainerDto.IsActive;

            bodyWornDeviceStore.SetItem(deviceId, new BodyWornDevice(deviceName, isEnabled: IsActive));

            Log.Debug($"Device management callback - DeviceId: {deviceId} (Active: {IsActive})");

            if (systemSettings.SystemMode == SystemMode.UserCentric)
            {
                // Do not add hardware/camera in this mode, userCentric only mode
                return SetSuccessfulResponseDto("Device Management - OK");
            }
            bool addedHardware;
            try
            {
                // Add/update a source/hardware with driver to receive device data
                var hardwareName = string.Format(Constants.DefaultHardwareNameCamera, deviceName, deviceId);
                addedHardware = await AddOrUpdateSourceAsync(deviceId, hardwareName, IsActive);
                isSourceManagementError = false;
            }
            catch (Exception ex)
            {
                await SendAlarmFromExceptionAsync(deviceId + "-" + deviceName, ex);
                isSourceManagementError = true;
                return SetFailedResponseDto("Failed to add or update hardware for device: " + deviceName + " (" + deviceId + "). Exception: " + ex.Message, HttpStatusCode.InternalServerError, ex);
            }

            if (addedHardware)
            {
                return SetSuccessfulResponseDto("Added hardware for device: " + deviceName + " (" + deviceId + ")");
            }

            return SetSuccessfulResponseDto("Updated hardware for device: " + deviceName + " (" + deviceId + ")");
        }

        public Task<ISwiftResponseDto> IsCameraAvailableAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct)
        {
            // Only validates the token; no camera or source is looked up.
            if (!IsRequestAuthenticated(swiftMetadataDto, out ISwiftResponseDto swiftResponseDto))
            {
                return Task.FromResult(swiftResponseDto);
            }
            return Task.FromResult(SetSuccessfulResponseDto("Camera Check - OK"));
        }

        /// <summary>
        /// Starts a recording. It finds the VMS source, makes sure that source can receive data,
        /// creates recording data on first sight, then adds and transfers one metadata clip keyed
        /// by TriggerOnTime. A repeated call for the same container reuses the stored recording and
        /// clip, so a retry transfers the clip again only while it is not complete.
        /// </summary>
        public async Task<ISwiftResponseDto> AddContainerCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct) 
        {
            if (!IsRequestAuthenticated(swiftMetadataDto, out ISwiftResponseDto swiftResponseDto))
            {
                return swiftResponseDto;
            }

            var recordingContainerId = swiftMetadataDto.ContainerDto.RecordingContainerId;
            var recordingId = new RecordingId(recordingContainerId);

            Log.Debug("Add container callback - Recording: " + recordingContainerId);

            // Flushing deletes any locally kept media for the recording instead of sending it
            // anywhere, and still answers with success.
            if (IsFlushing)
            {
                ClearErrorsForRecording(recordingId);
                DeleteMediaData(recordingId);
                return SetSuccessfulResponseDto("Container created (flushing). RecordingId: " + recordingContainerId);
            }

            // Add a clip with container metadata, for easier searches in VMS
            SourceId sourceId = null;
            // These flags record how far the try block got, so the catch can tell a missing source
            // from a source that could not be enabled and from a failed transfer.
            bool isHardwareFound = false;
            bool isHardwareEnabled = false;
            try
            {
                // Use driver-service to read info to find source/hardware
                sourceId = await FindSourceAsync(swiftMetadataDto.ContainerDto);
                isHardwareFound = true;

                // Prepare to add a clip containing container metadata
                // (transfer will be started when the container completes)
                IRecordingTransferer recordingTransferer = GetRecordingTransferer(IsCorruptRecording(swiftMetadataDto.ContainerDto));
                var sourceReady = await recordingTransferer.IsSourceReadyAsync(sourceId);
                if (!sourceReady)
                {
                    // A source that cannot be activated throws into the catch as
                    // SourceManagementError, because isHardwareFound is already true and
                    // isHardwareEnabled is still false. After a successful activation the request
                    // waits five seconds before sending data to that source.
                    var sourceActivated = await recordingTransferer.TryActivateSourceAsync(sourceId);
                    if (!sourceActivated)
                    {
                        throw new Exception(string.Format("Hardware is not enabled: {0}", sourceId));
                    }
                    await Task.Delay(TimeSpan.FromSeconds(5));

                    Log.Debug($"Hardware was enabled ({sourceId}) to receive recording.");
                }
                isHardwareEnabled = true;

                var propertyCollection = CreatePropertyCollection(swiftMetadataDto.ContainerDto);
                var recordingInfo = new RecordingInfo(sourceId, propertyCollection);

                // The corrupt flag is fixed when the recording data is first created. Later
                // callbacks read it back from recordingData.IsCorrupt instead of recomputing it.
                if (!recordingDataStore.Exists(recordingId))
                {
                    await recordingDataStore.CreateAsync(recordingId, recordingInfo, IsCorruptRecording(swiftMetadataDto.ContainerDto));
                    Log.Debug("Recording created : " + sourceId);
                }

                var recordingData = recordingDataStore.Load(recordingId);
                // The metadata clip is looked up by media type and TriggerOnTime. A repeated call
                // with the same trigger-on time finds the existing clip instead of adding another.
                var mediaClip = recordingData.GetMediaClip(MediaTypeFlag.Metadata, swiftMetadataDto.ContainerDto.TriggerOnTime);
                if (mediaClip == null)
                {
                    mediaClip = await AddContainerMetadataMediaClipToRecordingAsync(swiftMetadataDto.ContainerDto.TriggerOnTime,
                                                                                    swiftMetadataDto.ContainerDto.TriggerOffTime,
                                                                                    recordingData,
                                                                                    propertyCollection);
                }

                if (!mediaClip.IsComplete)
                {
                    if (mediaClip.IsError)
                    {
                        // Retry transfer when new data is added to the same recording
                        recordingDataStore.SetStatus(mediaClip, MediaTypeFlag.Metadata, MediaStatus.Pending);
                    }

                    // Waits up to five minutes for a transfer slot. If none frees up, the client
                    // gets 503 and nothing has been transferred.
                    var hasTransferLock = await transferMediaClipSemaphore.WaitAsync(transferLimitTimeout);
                    if (!hasTransferLock)
                    {
                        return SetFailedResponseDto("Too busy. Try again in a while.", HttpStatusCode.ServiceUnavailable);
                    }

                    try
                    {
                        Log.Debug($"Transferring metadata with new clip: {mediaClip}" +
                                  "RecordingId: " + recordingContainerId);

                        await recordingTransferer.TransferMediaClipAsync(sourceId, recordingId, swiftMetadataDto.ContainerDto.TriggerOnTime, MediaTypeFlag.Metadata);
                    }
                    finally
                    {
                        transferMediaClipSemaphore.Release();
                    }
                }

                var successMessage = mediaClip.IsComplete ? "Container already exists." : "Container created: ";

                return SetSuccessfulResponseDto(successMessage + " RecordingId: " + recordingContainerId);
            }
            catch (Exception ex)
            {
                // Maps the failure to a per-recording error. Transferer timeouts become
                // SourceManagementError, future timestamps ClockSyncError and corrupt recordings
                // CorruptRecordingError, and all three always alarm. Any other exception is
                // classified by how far the try got: FindSourceAsync throwing gives
                // DeviceNotFound, a failed activation gives SourceManagementError, and a later
                // failure gives TransferError.
                bool IsTrackErrorNeeded = true;
                HttpStatusCode httpErrorCode = HttpStatusCode.InternalServerError;

                var errorType = (ex as RecordingTransfererException)?.ErrorType ?? ErrorType.Unknown;

                if (errorType == ErrorType.Timeout)
                {
                    AddErrorForRecording(recordingId, SwiftError.SourceManagementError);
                }
                else if (errorType == ErrorType.TimeInFuture)
                {
                    AddErrorForRecording(recordingId, SwiftError.ClockSyncError);
                }
                else if (errorType == ErrorType.CorruptRecording)
                {
                    AddErrorForRecording(recordingId, SwiftError.CorruptRecordingError);
                }
                else
                {
                    var errorInfo = AddErrorForRecording(recordingId,
                        GetSwiftError(isHardwareFound, isHardwareEnabled));

                    // No alarm on first failed transfer, transfer may fail when source/hardware
                    // is enabled for recording receiving the first time.
                    if (errorInfo.Error == SwiftError.TransferError)
                    {
                        // The check reads the entry's stored count, and the alarm is sent once it
                        // reaches 2. AddErrorForRecording keeps the type of an existing entry, so
                        // errorInfo.Error is the type first recorded for this recording.
                        IsTrackErrorNeeded = errorInfo.ErrorCount >= 2;
                    }
                }

                if (IsTrackErrorNeeded)
                {
                    await SendAlarmFromExceptionAsync(recordingId.ToString(), ex, sourceId);
                }

                // Every failure in this method answers 500, with the exception message appended to
                // the text.
                return SetFailedResponseDto("Failed to create. " + ex.Message + " (RecordingId: " + recordingContainerId + ")", httpErrorCode, ex);
            }
        }

        /// <summary>
        /// Returns true when the container metadata indicates the recording is old and should be treated as corrupt.
        /// </summary>
        /// <param name="swiftContainerDto">Container metadata</param>
        private bool IsCorruptRecording(Telvonex.BodyWorn.Swift.SwiftInterfaces.ISwiftContainerDto swiftContainerDto)
        {
            // Age is measured against the local clock with DateTime.Now. A trigger-on time in the
            // future gives a negative age, which is not corrupt for any non-negative
            // MaxRecordingAge.
            return DateTime.Now - swiftContainerDto.TriggerOnTime > Constants.MaxRecordingAge;
        }

        /// <summary>
        /// Receives one Matroska evidence file for a known recording and stores it under
        /// Constants.MediaData as a new clip keyed by StartTimeIso. It then transfers the clip to
        /// the VMS. The recording data must already exist from AddContainerCallbackAsync, since it
        /// is loaded by id. A repeat call for a complete clip closes the body and succeeds; an
        /// incomplete or failed clip is transferred again from its registered data without reading
        /// the body.
        /// </summary>
        public async Task<ISwiftResponseDto> UploadRecordingCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct)
        {
            if (!IsRequestAuthenticated(swiftMetadataDto, out ISwiftResponseDto swiftResponseDto))
            {
                return swiftResponseDto; 
            }

            var recordingContainerId = swiftMetadataDto.ContainerDto?.RecordingContainerId;
            var recordingId = new RecordingId(recordingContainerId);

            Log.Debug("Upload recording callback. Recording: " + recordingContainerId);

            // Flushing returns before PendingTransferCount is touched, so flushed files are not
            // counted.
            if (IsFlushing)
            {
                DiscardRecordingStream(swiftMetadataDto.ObjectDto.RequestStream);
                ClearErrorsForRecording(recordingId);
                return SetSuccessfulResponseDto("Successfully flushed recording file " + swiftMetadataDto.ObjectDto.FileName + ". RecordingId: " + recordingContainerId);
            }
            RecordingData recordingData = null;
            try
            {
                // Incremented as the first step of the try, so the finally below decrements it
                // exactly once on every return or exception from here on.
                lock (pendingTransferLock) { PendingTransferCount++; }

                // The disk check runs before the body is read. Its result sets the shared
                // isLowDiskSpaceError flag either way, so a later upload that sees enough space
                // clears the error reported by Error.
                var freeSpace = DiskHelper.GetFreeDiskSpaceOnApplicationDataDisk();
                if (freeSpace < Constants.MinFreeSystemDiskSpace)
                {
                    isLowDiskSpaceError = true;
                    throw new Exception("Low disk space");
                }
                isLowDiskSpaceError = false;

                recordingData = recordingDataStore.Load(recordingId);

                // Only a body of content type video/x-matroska (compared case-insensitively) and
                // file type Evidence is accepted. Anything else answers 500 without reading the
                // body, and still passes through the finally that decrements the pending count.
                if (!"video/x-matroska".Equals(swiftMetadataDto.ObjectDto.ContentType, StringComparison.OrdinalIgnoreCase) ||
                    SwiftFileType.Evidence != swiftMetadataDto.ObjectDto.FileType)
                {
                    return SetFailedResponseDto("Unsupported media: " + swiftMetadataDto.ObjectDto.ContentType + " RecordingId: " + recordingContainerId, HttpStatusCode.InternalServerError);
                }

                // Video and audio clips are looked up by the file's StartTimeIso, so a retried
                // upload of the same file finds the clip registered by the earlier attempt.
                var mediaClip = recordingData.GetMediaClip(MediaTypeFlag.Video | MediaTypeFlag.Audio, swiftMetadataDto.ObjectDto.StartTimeIso);
                if (mediaClip == null)
                {
                    // Only new files take an upload slot. The body is written to disk while the
                    // slot is held. The slot is released in finally even when writing fails, and
                    // the exception then goes on to the outer catch.
                    var hasUploadLock = await uploadMediaClipSemaphore.WaitAsync(transferLimitTimeout);
                    if (!hasUploadLock)
                    {
                        return SetFailedResponseDto("Too busy. Try again in a while.", HttpStatusCode.ServiceUnavailable);
                    }

                    try
                    {
                        Log.Debug("Receiving recording clip. Recording: " + recordingContainerId);

                        // Store video
                        mediaClip = await AddMediaClipToRecordingAsync(recordingData, swiftMetadataDto);

                        Log.Debug("Recording clip received. Recording: " + recordingContainerId);
                    }
                    catch
                    {
                        Log.Error("Error when receiving recording clip. Recording: " + recordingContainerId);
                        throw;
                    }
                    finally
                    {
                        uploadMediaClipSemaphore.Release();
                    }
                }

                // A complete clip means this file was already transferred. The body is closed and
                // success returned without a second transfer.
                if (mediaClip.IsComplete)
                {
                    DiscardRecordingStream(swiftMetadataDto.ObjectDto.RequestStream);
                    return SetSuccessfulResponseDto("Recording file already uploaded: " + swiftMetadataDto.ObjectDto.FileName + ". RecordingId: " + recordingContainerId);
                }
                // A clip left in error by a previous attempt is reset to Pending for each media
                // type it carries, so the transfer below tries it again.
                if(mediaClip.IsError)
                {
                    if(mediaClip.MediaTypes.HasFlag(MediaTypeFlag.Video))
                    {
                        // Retry transfer when new data is added to the same recording
                        recordingDataStore.SetStatus(mediaClip, MediaTypeFlag.Video, MediaStatus.Pending);
                    }
                    if(mediaClip.MediaTypes.HasFlag(MediaTypeFlag.Audio))
                    {
                        // Retry transfer when new data is added to the same recording
                        recordingDataStore.SetStatus(mediaClip, MediaTypeFlag.Audio, MediaStatus.Pending);
                    }
                }
                // The transfer slot is taken only after the file is on disk and the upload slot
                // has been released, so the two limits apply to separate phases of the request.
                var hasTransferLock = await transferMediaClipSemaphore.WaitAsync(transferLimitTimeout);
                if (!hasTransferLock)
                {
                    return SetFailedResponseDto("Too busy. Try again in a while.", HttpStatusCode.ServiceUnavailable);
                }

                try
                {
                    // Make sure the clip data is registered before transferring
                    Log.Debug($"Transferring recording with new clip: {mediaClip}" +
                              "RecordingId: " + recordingContainerId);

                    // Transfer file to media database
                    await GetRecordingTransferer(recordingData.IsCorrupt).TransferMediaClipAsync(
                        recordingData.RecordingInfo.SourceId, recordingId,
                        swiftMetadataDto.ObjectDto.StartTimeIso, MediaTypeFlag.Video | MediaTypeFlag.Audio);

                    try
                    {
                        // After a successful transfer, media data of completed clips is purged. A
                        // purge failure is only logged and the upload still reports success.
                        recordingDataStore.PurgeCompleteMediaData(recordingId);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to purge complete media clip data. " + ex.Message);
                    }
                }
                finally
                {
                    transferMediaClipSemaphore.Release();
                }
                return SetSuccessfulResponseDto("Successfully uploaded recording file " + swiftMetadataDto.ObjectDto.FileName + ". RecordingId: " + recordingContainerId);
            }
            catch (Exception ex)
            {
                bool IsTrackErrorNeeded = true;
                HttpStatusCode httpErrorCode = HttpStatusCode.InternalServerError;

                // Same mapping as in AddContainerCallbackAsync, except that every other exception,
                // including the low disk space error thrown above, becomes TransferError.
                // recordingData is still null if the failure came before Load, and the alarm then
                // falls back to the local recording server item.
                var errorType = (ex as RecordingTransfererException)?.ErrorType ?? ErrorType.Unknown;

                if (errorType == ErrorType.Timeout)
                {
                    AddErrorForRecording(recordingId, SwiftError.SourceManagementError);
                }
                else if (errorType == ErrorType.TimeInFuture)
                {
                    AddErrorForRecording(recordingId, SwiftError.ClockSyncError);
                }
                else if (errorType == ErrorType.CorruptRecording)
                {
                    AddErrorForRecording(recordingId, SwiftError.CorruptRecordingError);
                }
                else
                {
                    var errorInfo = AddErrorForRecording(recordingId, SwiftError.TransferError);

                    // First failed transfer may happen when VMS source/hardware is enabled for recording
                    // receiving, do not produce any alarm at the first failed attempt
                    IsTrackErrorNeeded = errorInfo.ErrorCount >= 2;
                }

                if (IsTrackErrorNeeded)
                {
                    await SendAlarmFromExceptionAsync(recordingId.ToString(), ex, recordingData?.RecordingInfo?.SourceId);
                }

                return SetFailedResponseDto("Failed to upload recording file. " + ex.Message + " (RecordingId: " + recordingContainerId + ")", httpErrorCode, ex);
            }
            finally
            {
                lock (pendingTransferLock) { PendingTransferCount--; }
            }
        }

        /// <summary>
        /// Finalizes a container after all its files have arrived. It writes the container
        /// properties as metadata across the recording's full span from StartTimeUtc to EndTimeUtc
        /// and sends a notice for corrupt recordings. It then clears the recording's errors and
        /// reports duration and size to tracking. Any failure is recorded as TransferError and
        /// always alarms, with no count threshold.
        /// </summary>
        public async Task<ISwiftResponseDto> TreeDoneAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct)
        {
            if (!IsRequestAuthenticated(swiftMetadataDto, out ISwiftResponseDto swiftResponseDto))
            {
                return swiftResponseDto;
            }

            var recordingContainerId = swiftMetadataDto.ContainerDto?.RecordingContainerId;
            var recordingId = new RecordingId(recordingContainerId);

            Log.Debug("Tree done callback - Recording: " + recordingContainerId);

            if (IsFlushing)
            {
                ClearErrorsForRecording(recordingId);
                return SetSuccessfulResponseDto("Flushing of container complete. RecordingId: " + recordingContainerId);
            }

            RecordingData recordingData = null;
            try
            {
                recordingData = recordingDataStore.Load(recordingId);
                
                // Metadata goes through the same kind of transferer as the media, offload or VMS,
                // chosen by the corrupt flag stored with the recording.
                await GetRecordingTransferer(recordingData.IsCorrupt).WriteMetadataAsync(recordingData.RecordingInfo.SourceId, recordingId, systemSettings.SystemMode, recordingData.StartTimeUtc, recordingData.EndTimeUtc, recordingData.RecordingInfo.Properties);

                // The corrupt notice is sent whatever OffloadCorruptRecordings is set to. Its body
                // names the offload folder and the date retention ends, which is now plus
                // OffloadRetentionTimeDays. Its alarm id has a "Corrupt_" prefix, so it differs
                // from error alarms that use the plain recording id.
                if(recordingData.IsCorrupt)
                {
                    var body = string.Format(Resources.CorruptRecordingOffloadedMessage, Constants.ProductName, 
                                                                                Environment.MachineName, 
                                                                                systemSettings.OffloadFolder, 
                                                                                DateTime.Now.AddDays(systemSettings.OffloadRetentionTimeDays));
        
                    await SendAlarmAsync("Corrupt_" + recordingId.ToString(), body, Resources.CorruptRecordingOffloaded, DateTime.UtcNow, recordingData.RecordingInfo.SourceId);
                }

                ClearErrorsForRecording(recordingId);

                // Duration is reported in hours and size in megabytes; for example a 90 minute
                // recording reports 1.5.
                var recMetric = new Dictionary<string, double>{
                    {"RecordingDuration", recordingData.Duration.TotalHours},
                    {"RecordingSize", recordingData.SizeMB}
                };

                TrackerFactory.Instance.TrackEvent("Recording Transferred", 
                                                   new Dictionary<string, string>{{"IsCorrupt", recordingData.IsCorrupt.ToString()}}, 
                                                   recMetric);

                return SetSuccessfulResponseDto("Successfully completed upload for container. RecordingId: " + recordingContainerId);
            }
            catch (Exception ex)
            {
                AddErrorForRecording(recordingId, SwiftError.TransferError);

                await SendAlarmFromExceptionAsync(recordingId.ToString(), ex, recordingData?.RecordingInfo?.SourceId);

                return SetFailedResponseDto("Failed to finalize recording: " + ex.Message + " (RecordingId: " + recordingContainerId + ")", HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Turns an App object into a bookmark on the recording. It builds properties from the
        /// non-empty description, category and tags, and picks a stop time. The category's settings
        /// may then add an evidence lock and an alarm, and the bookmark is written through the
        /// transferer. Failures answer 500 but neither record a per-recording error nor send an
        /// alarm.
        /// </summary>
        public async Task<ISwiftResponseDto> AddMetadataCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct)
        {
            if (!IsRequestAuthenticated(swiftMetadataDto, out ISwiftResponseDto swiftResponseDto))
            {
                return swiftResponseDto;
            }

            var recordingContainerId = swiftMetadataDto.ContainerDto.RecordingContainerId;
            var recordingId = new RecordingId(recordingContainerId);

            Log.Debug("Add metadata callback - Recording: " + recordingContainerId);

            if (IsFlushing)
            {
                // While flushing, metadata is acknowledged and dropped.
                return SetSuccessfulResponseDto("Successfully flushed metadata. RecordingId: " + recordingContainerId);
            }
            RecordingData recordingData = null;
            try
            {
                recordingData = recordingDataStore.Load(recordingId);

                if (swiftMetadataDto.ObjectDto.ObjectType == SwiftObjectType.App)
                {
                    var propertyCollection = new PropertyCollection("Bookmark");

                    if (!string.IsNullOrEmpty(swiftMetadataDto.ObjectDto.Description))
                    {
                        propertyCollection.AddProperty(KnownProperties.PropNameNotes, swiftMetadataDto.ObjectDto.Description);
                    }
                    if (!string.IsNullOrEmpty(swiftMetadataDto.ObjectDto.CategoryName))
                    {
                        propertyCollection.AddProperty(KnownProperties.PropNameCategory, swiftMetadataDto.ObjectDto.CategoryName);
                    }
                    if (!string.IsNullOrEmpty(swiftMetadataDto.ObjectDto.Tags))
                    {
                        propertyCollection.AddProperty(KnownProperties.PropNameTags, FormatTags(swiftMetadataDto.ObjectDto.Tags));
                    }

                    // Default stop-time for bookmarks
                    var stopTime = swiftMetadataDto.ObjectDto.StopTime;
                    // A stop time that is not after the start, such as a zero-length bookmark, is
                    // stretched to the end of the whole recording.
                    if (stopTime <= swiftMetadataDto.ObjectDto.StartTime)
                    {
                        stopTime = recordingData.EndTimeUtc;
                    }

                    var category = new Category(swiftMetadataDto.ObjectDto.CategoryId, swiftMetadataDto.ObjectDto.CategoryName);
                    // Settings are matched by category id only. A category without a setting gets
                    // neither lock nor alarm, but the bookmark is still written.
                    var categorySetting = systemSettings.CategorySettings.FirstOrDefault(m => m.Category.Id == category.Id);
                    if (categorySetting != null)
                    {
                        // Create an evidence lock, if lock feature is supported and
                        //   1) media is not a corrupt recording
                        //   2) category has a retention time
                        if (evidenceLockService.IsEvidenceLockSupported() && !recordingData.IsCorrupt && categorySetting.RetentionTimeDays > 0)
                        {
                            // The lock covers the whole recording from StartTimeUtc to EndTimeUtc,
                            // not just the bookmark span, and lasts the category's
                            // RetentionTimeDays. A retention of 0 or less creates no lock.
                            await evidenceLockService.CreateEvidenceLockAsync(recordingData.RecordingInfo.SourceId,
                                                                              recordingData.StartTimeUtc,
                                                                              recordingData.EndTimeUtc,
                                                                              categorySetting.RetentionTimeDays,
                                                                              category,
                                                                              propertyCollection);
                        }
                        if (categorySetting.TriggerAlarm)
                        {
                            var description = "A new body worn camera recording with category '" + categorySetting.Category.Name + "' has been received." +
                                              string.Format("Recording Time:\t{0}", recordingData.StartTimeUtc.ToLocalTime());

                            await SendAlarmAsync(recordingId.ToString(), description, "Incoming recording (" + categorySetting.Category.Name + ")", DateTime.UtcNow, recordingData.RecordingInfo.SourceId);
                        }
                    }

                    // The bookmark itself spans the client's StartTime to the stop time chosen
                    // above.
                    await GetRecordingTransferer(recordingData.IsCorrupt).WriteMetadataAsync(recordingData.RecordingInfo.SourceId, recordingId, systemSettings.SystemMode, swiftMetadataDto.ObjectDto.StartTime, stopTime, propertyCollection);
                }
                else
                {
                    // Only SwiftObjectType.App is stored; every other object type is refused with
                    // 500.
                    return SetFailedResponseDto("Unknown ObjectType, cannot save this data. (RecordingId: " + recordingContainerId + ")", HttpStatusCode.InternalServerError);
                }

                return SetSuccessfulResponseDto("Successfully uploaded metadata. RecordingId: " + recordingContainerId);
            }
            catch (Exception ex)
            {
                return SetFailedResponseDto("Failed to uploaded metadata. " + ex.Message + " (RecordingId: " + recordingContainerId + ")", HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Reports a fixed capability set, serialized with Json.NET as an object whose StoreAndRead
        /// member has StoreBookmarks and StoreSignedVideo set to true. The answer depends on the
        /// request only through the token check.
        /// </summary>
        public async Task<ISwiftResponseDto> GetCapabilitiesCallbackAsync(IBodyWornRequestDto swiftMetadataDto, CancellationToken ct)
        {
            if (!IsRequestAuthenticated(swiftMetadataDto, out ISwiftResponseDto swiftResponseDto))
            {
                return swiftResponseDto;
            }

            Log.Debug("Get capabilities callback");

            try
            {
                var capabilities = JsonConvert.SerializeObject(new { StoreAndRead = new StoreAndRead { StoreBookmarks = true, StoreSignedVideo = true }});
                return await Task.Run(() => new SwiftResponseDto(capabilities, HttpStatusCode.OK));
            }
            catch (Exception ex)
            {
                return SetFailedResponseDto("Failed to get capabilities: " + ex.Message, HttpStatusCode.InternalServerError, ex);
            }
        }

        public void Dispose()
        {
            uploadMediaClipSemaphore.Dispose();
            transferMediaClipSemaphore.Dispose();
        }

        /// <summary>
        /// Add a source/hardware in VMS system, based on data from driver
        /// </summary>
        /// <param name="id">User id or camera id</param>
        /// <param name="displayName">Hardware name</param>
        /// <param name="isActive">Make recordings available if true</param>
        private async Task<bool> AddOrUpdateSourceAsync(string id, string displayName, bool isActive)
        {
            // A source counts as existing only if it appears among all sources the driver reports.
            // The same id always maps to a SourceId through the factory with index 0, the same
            // mapping CreateSourceId uses later. The driver group follows SystemMode. Returns true
            // only when a new source was added.
            IDriverManagement driverManagement = new DriverManagement();

            IUserSourceIdFactory userSourceIdFactory = new UserSourceIdFactory();
            SourceId sourceId = userSourceIdFactory.CreateNew(id, 0);

            var sourceExists = (await driverManagement.GetSourcesAsync()).Any(s => s == sourceId);

            string driverGroupName = systemSettings.SystemMode == SystemMode.UserCentric ?
                                     Constants.DefaultDriverUserCameraGroupName :
                                     Constants.DefaultDriverCameraGroupName;

            if (sourceExists)
            {
                // Check if connection details are up to date
                await driverManagement.UpdateSourceAsync(sourceId, displayName, driverGroupName, isActive);
                return false;
            }

            await driverManagement.AddSourceAsync(sourceId, displayName, driverGroupName, isActive);
            return true;
        }

        /// <summary>
        /// Returns the source/hardware id representing this container
        /// </summary>
        /// <param name="container">Container metadata</param>
        private async Task<SourceId> FindSourceAsync(ISwiftContainerDto container)
        {
            // Throws a plain Exception when no matching source exists. AddContainerCallbackAsync
            // classifies that as DeviceNotFound, because isHardwareFound is still false at that
            // point.
            var sources = await new DriverManagement().GetSourcesAsync();

            var sourceId = CreateSourceId(container);
            if (!sources.Any(s => s == sourceId))
            {
                throw new Exception("Cannot find a source/hardware for recording. Camera: " + container.BwcSerialNumber + " User: " + container.UserId + " " +
                                    $"(Mode: {systemSettings.SystemMode})");
            }

            return sourceId;
        }

        /// <summary>
        /// Create SourceId related to container metadata
        /// </summary>
        /// <param name="container">Container metadata</param>
        private SourceId CreateSourceId(ISwiftContainerDto container) 
        {
            // UserCentric keys the source by the container's UserId; any other mode uses
            // BwcSerialNumber. Both use index 0, matching AddOrUpdateSourceAsync.
            IUserSourceIdFactory userSourceIdFactory = new UserSourceIdFactory();
            if (systemSettings.SystemMode == SystemMode.UserCentric)
            {
                return userSourceIdFactory.CreateNew(container.UserId, 0);
            }
            else
            {
                return userSourceIdFactory.CreateNew(container.BwcSerialNumber, 0);
            }
        }

        /// <summary>
        /// As used by AddContainerCallbackAsync: (false, false) gives DeviceNotFound, (true, false)
        /// SourceManagementError and (true, true) TransferError. (false, true) does not arise
        /// there, since the enabled flag is only set after the source is found.
        /// </summary>
        private SwiftError GetSwiftError(bool isHardwareFound, bool isHardwareEnabled)
        {
            if (!isHardwareFound)
            {
                return SwiftError.DeviceNotFound;
            }
            if (!isHardwareEnabled)
            {
                return SwiftError.SourceManagementError;
            }
            return SwiftError.TransferError;
        }

        /// <summary>
        /// The file name joins the recording id and the client's file name; a recording id rendered
        /// as r1 and "clip.mkv" give MediaData\r1_clip.mkv. Names such as "..\x.mkv" that resolve
        /// outside MediaData are rejected before anything is written. The size is converted from
        /// bytes to megabytes, so 5,242,880 bytes become 5.0. Access rules are applied to the
        /// folder again after each write.
        /// </summary>
        private async Task<MediaClip> AddMediaClipToRecordingAsync(RecordingData recordingData, IBodyWornRequestDto swiftMetadataDto)
        {
            // Store file in temp directory
            if (!Directory.Exists(Constants.MediaData))
            {
                Directory.CreateDirectory(Constants.MediaData);
                SetFullControlForEveryone(Constants.MediaData);
            }
            var fileName = Constants.MediaData + "\\" + recordingData.Id + "_" + swiftMetadataDto.ObjectDto.FileName;
            if (!IsInsideMediaDataDirectory(fileName))
            {
                throw new ArgumentException("Invalid recording file name: " + swiftMetadataDto.ObjectDto.FileName);
            }
            var fileSize = await SaveFileStreamAsync(fileName, swiftMetadataDto.ObjectDto.RequestStream);
            SetFullControlForEveryone(Constants.MediaData);

            var mediaClip = new MediaClip(recordingData.Id, MediaFileType.MatroskaFile, MediaTypeFlag.Video | MediaTypeFlag.Audio, swiftMetadataDto.ObjectDto.StartTimeIso, swiftMetadataDto.ObjectDto.StopTimeIso, fileSize / 1024d / 1024d, fileName);
            recordingData = await recordingDataStore.AddMediaClipAsync(recordingData.Id, mediaClip);

            return mediaClip;
        }

        private static void SetFullControlForEveryone(string path)
        {
            try
            {
                // Only PlatformNotSupportedException is handled; any other failure from
                // FilePermissionService propagates to the caller.
                FilePermissionService.SetFullControlForEveryone(path);
            }
            catch (PlatformNotSupportedException ex)
            {
                // No file access rules on this platform: the folder keeps its default access.
                Log.Warn("Could not set access rules on " + path, ex);
            }
        }

        private static bool IsInsideMediaDataDirectory(string path)
        {
            // The trailing separator stops a sibling folder that shares the prefix from passing.
            // With MediaData at C:\Media, C:\MediaOld\a.mkv is rejected while C:\Media\r1_a.mkv is
            // accepted. GetFullPath resolves ".." segments on both sides first, and the comparison
            // ignores case.
            var mediaDirectory = Path.GetFullPath(Constants.MediaData).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(mediaDirectory, StringComparison.OrdinalIgnoreCase);
        }

        private async Task<MediaClip> AddContainerMetadataMediaClipToRecordingAsync(
            DateTime startTime, DateTime stopTime, RecordingData recordingData, PropertyCollection propertyCollection)
        {
            // Store file in temp directory
            if (!Directory.Exists(Constants.MediaData))
            {
                Directory.CreateDirectory(Constants.MediaData);
                SetFullControlForEveryone(Constants.MediaData);
            }
            // Each recording has one metadata file path, the recording id plus
            // Constants.ContainerMetadataFileSuffix, independent of the request.
            var fileName = Constants.MediaData + "\\" + recordingData.Id + "_" + Constants.ContainerMetadataFileSuffix;

            // Create metadata file and get ending time for the recording.
            // Note ending time may increase when timestamp is part of metadata
            containerMetadataService.CreateData(fileName, propertyCollection, out DateTime expandedStopTime);
            // The clip ends at the later of TriggerOffTime and the stop time CreateData reports.
            // If start and stop are still equal, for example both 10:00:00.000, the stop becomes
            // 10:00:00.001. The clip is registered with a size of 0.
            if (stopTime < expandedStopTime)
            {
                stopTime = expandedStopTime;
            }

            // Add a media clip
            if (startTime == stopTime)
            {
                // Clips with 0 milliseconds duration is invalid
                stopTime = startTime.AddMilliseconds(1);
            }
            var mediaClip = new MediaClip(recordingData.Id, MediaFileType.MetadataXml, MediaTypeFlag.Metadata, startTime, stopTime, 0, fileName);
            recordingData = await recordingDataStore.AddMediaClipAsync(recordingData.Id, mediaClip);

            return mediaClip;
        }

        /// <summary>
        /// Save stream (if server) to temporary location
        /// </summary>
        /// <param name="path">Pathname for new temp file</param>
        /// <param name="stream">Incoming stream</param>
        /// <returns>Bytes read from filestream</returns>
        private async Task<long> SaveFileStreamAsync(string path, Stream stream)
        {
            // FileMode.Create replaces an existing file of the same name, so a retried upload
            // overwrites an earlier partial file. The returned size is the output length after
            // copying, that is, the bytes written. On failure the partial file is deleted and the
            // exception rethrown.
            long bytesRead;
            try
            {
                using (FileStream output = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    await stream.CopyToAsync(output);
                    bytesRead = output.Length;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error writing file", e);
                // Cleanup
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                throw;
            }
            return bytesRead;
        }

        /// <summary>
        /// Discard the incoming stream
        /// </summary>
        /// <param name="stream">The incoming stream</param>
        private void DiscardRecordingStream(Stream stream)
        {
            // Reads one byte from the body; disposing the BinaryReader then also closes the
            // underlying stream. An empty body makes ReadByte throw EndOfStreamException.
            using (BinaryReader brInput = new BinaryReader(stream))
            {
                brInput.ReadByte();
            }
        }

        private PropertyCollection CreatePropertyCollection(ISwiftContainerDto containerDto)
        {
            // User and camera names are added only when the management callbacks stored them
            // earlier. Every other field is always added: text goes through FormatPropVal, so null
            // becomes empty, and the two trigger times are added as given.
            var properties = new PropertyCollection("Metadata");

            if (bodyWornUserStore.FindItem(containerDto.UserId, out BodyWornUser bodyWornUser))
            {
                properties.AddProperty(KnownProperties.PropNameUserName, bodyWornUser.Name);
            }

            if (bodyWornDeviceStore.FindItem(containerDto.BwcSerialNumber, out BodyWornDevice bodyWornDevice))
            {
                properties.AddProperty(KnownProperties.PropNameCameraName, bodyWornDevice.Name);
            }

            properties.AddProperty(KnownProperties.PropNameCategory, FormatPropVal(containerDto.Category));
            properties.AddProperty(KnownProperties.PropNameAssignedTo, FormatPropVal(containerDto.AssignedTo));
            properties.AddProperty(KnownProperties.PropNameTrigger, FormatPropVal(containerDto.Trigger));
            properties.AddProperty(KnownProperties.PropNameTriggerOnTime, containerDto.TriggerOnTime);
            properties.AddProperty(KnownProperties.PropNameTriggerOffTime, containerDto.TriggerOffTime);
            properties.AddProperty(KnownProperties.PropNameTriggerOn, FormatPropVal(containerDto.TriggerOn));
            properties.AddProperty(KnownProperties.PropNameTriggerOff, FormatPropVal(containerDto.TriggerOff));
            properties.AddProperty(KnownProperties.PropNameBwcModel, FormatPropVal(containerDto.BwcModel));
            properties.AddProperty(KnownProperties.PropNameTriggerOnLocation, FormatPropVal(containerDto.TriggerOnLocation));
            properties.AddProperty(KnownProperties.PropNameTriggerOffLocation, FormatPropVal(containerDto.TriggerOffLocation));
            properties.AddProperty(KnownProperties.PropNameScuSerialNumber, FormatPropVal(containerDto.ScuSerialNumber));
            properties.AddProperty(KnownProperties.PropNameBwcSerialNumber, FormatPropVal(containerDto.BwcSerialNumber));
            return properties;
        }

        private string FormatPropVal(string value)
        {
            // UrlDecode also turns '+' into a space; for example "Patrol+A%2F1" becomes "Patrol
            // A/1".
            if (value == null)
            {
                return string.Empty;
            }

            // Some properties are URL encoded, while others are not... normalize to decoded version.
            return HttpUtility.UrlDecode(value);
        }

        private async Task SendAlarmAsync(string id, string description, string title, DateTime time, SourceId sourceId = null)
        {
            // Alarms are best effort. When alarms are disabled the method returns early, and any
            // failure, including the item lookup, is tracked rather than thrown, so a callback
            // never fails because of its alarm.
            try
            {
                if (systemSettings.DisableAlarms)
                {
                    Log.Debug("No alarm created (disabled)");
                    return;
                }
                
                var item = await GetItemForSourceAsync(sourceId);
                
                var xpNotificationService = new XProtectNotificationService("Telvonex Recording Transfer");
                xpNotificationService.SendAlarm(title, item, time, description, id);
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackError("Send Alarm Error", ex);
            }
        }

        private async Task SendAlarmFromExceptionAsync(string id, Exception exception, SourceId sourceId = null)
        {
            try
            {
                if (systemSettings.DisableAlarms)
                {
                    Log.Debug("No alarm created (disabled)");
                    return;
                }

                var item = await GetItemForSourceAsync(sourceId);

                var errorMessage = exception.Message;

                // The three known transferer error kinds get a resource message. A timeout
                // replaces the original text entirely, while clock and corrupt errors keep it as
                // details. The id passed in is the caller's recording id or its user/device id and
                // name string.
                var errorType = (exception as RecordingTransfererException)?.ErrorType ?? ErrorType.Unknown;
                if (errorType == ErrorType.Timeout)
                {
                    errorMessage = string.Format(Resources.DeviceError, "VMS");
                }
                else if (errorType == ErrorType.TimeInFuture)
                {
                    errorMessage = Resources.ClockSyncError + "\n\nDetails: " + errorMessage;
                }
                else if (errorType == ErrorType.CorruptRecording)
                {
                    errorMessage = string.Format(Resources.CorruptRecordingError, id, errorMessage);
                }

                var xpNotificationService = new XProtectNotificationService("Telvonex Recording Transfer");

                var descriptionBuilder = new StringBuilder();
                descriptionBuilder.Append("Application: ");
                descriptionBuilder.Append(Constants.ProductName);
                descriptionBuilder.Append("\nMachine: ");
                descriptionBuilder.Append(Environment.MachineName);
                descriptionBuilder.Append("\nError: ");
                descriptionBuilder.Append(errorMessage);

                xpNotificationService.SendAlarm("Recording transfer error (" + Environment.MachineName + ")", item, DateTime.Now, descriptionBuilder.ToString(), id);
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackError("Send Alarm Error", ex);
            }
        }

        private async Task<VideoOS.Platform.Item> GetItemForSourceAsync(SourceId sourceId)
        {
            // Falls back to the local recording server item when no source is given, the driver
            // throws DriverManagementException, or the driver returns no camera. Other exceptions
            // propagate to the alarm method, which tracks them.
            Item sourceItem = null;
            if (sourceId != null)
            {
                try
                {
                    sourceItem = await new DriverManagement().GetCameraForSourceAsync(sourceId);
                }
                catch (DriverManagementException)
                {
                }
            }

            if (sourceItem == null)
            {
                // Source error (probably) or use item for any recording server
                sourceItem = new XProtectItemFinder().GetLocalRecordingServerItem();
            }

            return sourceItem;
        }

        private ISwiftResponseDto SetFailedResponseDto(string message, HttpStatusCode statusCode, Exception exception = null)
        {
            // Logs the text with the "Error: " prefix, including the exception when one is given,
            // and returns that same text with the chosen status.
            message = "Error: " + message;

            if (exception != null)
            {
                Log.Error(message, exception);
            }
            else
            {
                Log.Error(message);
            }

            return new SwiftResponseDto()
            {
                Message = message,
                HttpStatusCode = statusCode
            };
        }

        private ISwiftResponseDto SetSuccessfulResponseDto(string message)
        {
            // Every success answers 201 Created, including flush acknowledgements and repeats of
            // work already complete.
            message = "Success: " + message;

            Log.Debug(message);

            return new SwiftResponseDto()
            {
                Message = message,
                HttpStatusCode = HttpStatusCode.Created
            };
        }

        private void DeleteMediaData(RecordingId recordingId)
        {
            // Failures are tracked and swallowed, so a flushed container still gets a success
            // answer.
            try
            {
                recordingDataStore.DeleteMediaData(recordingId);
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackError("Failed to delete recording and clips", ex);
            }
        }

        private SwiftErrorInfo AddErrorForRecording(RecordingId recordingId, SwiftError error)
        {
            // For an existing recording only the count grows; the error passed in is ignored and
            // the first recorded type stays. For example, TransferError followed by ClockSyncError
            // for the same recording leaves TransferError with its count raised by one. The
            // returned object is the dictionary's own entry, read by callers for its count.
            lock (recordingErrors)
            {
                if (recordingErrors.ContainsKey(recordingId))
                {
                    recordingErrors[recordingId].ErrorCount++;
                }
                else
                {
                    recordingErrors[recordingId] = new SwiftErrorInfo(error);
                }
                return recordingErrors[recordingId];
            }
        }

        private void ClearErrorsForRecording(RecordingId recordingId)
        {
            // A recording without an entry is left as is, so this can be called for any recording.
            lock (recordingErrors)
            {
                if (recordingErrors.ContainsKey(recordingId))
                {
                    recordingErrors.Remove(recordingId);
                }
            }
        }

        /// <summary>
        /// Deletes every file directly in MediaData whose full path is not the FileLocation of an
        /// incomplete clip in some stored recording; subfolders are not visited. Files of complete
        /// clips and files no recording refers to are both removed. A failed delete is logged and
        /// the rest continue, and the number of deleted files is logged once at the end.
        /// </summary>
        private void PurgeUnusedMediaFiles()
        {
            int counter = 0;

            var directoryInfo = new DirectoryInfo(Constants.MediaData);
            if (directoryInfo.Exists)
            {
                // Build list of incomplete clips, that should not be purged
                var incompleteFiles = new List<string>();
                var recordings = recordingDataStore.GetAllRecordings();
                foreach (var recordingId in recordings)
                {
                    var data = recordingDataStore.Load(recordingId);
                    var incompleteClips = data.MediaClipList.Where(c => !c.IsComplete);
                    incompleteFiles.AddRange(incompleteClips.Select(m => m.FileLocation));
                }

                foreach (var fileInfo in directoryInfo.GetFiles())
                {
                    if (!incompleteFiles.Contains(fileInfo.FullName))
                    {
                        // No reference to this file, not part of transfer queue so we can delete
                        try
                        {
                            File.Delete(fileInfo.FullName);
                            counter++;
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Failed to delete media file: {fileInfo.Name}. {ex.Message}");
                        }
                    }
                }
            }

            if (counter > 0)
            {
                Log.Info($"Purged {counter} unused media files");
            }
        }

        private string FormatTags(string rawTags)
        {
            // Splits on ';' and wraps each piece in brackets, so "urgent;review" gives "[urgent]
            // [review]" and "a;;b" gives "[a] [] [b]". The only caller passes non-empty strings.
            var tags = rawTags.Split(';');
            return string.Join(" ", tags.Select(t => $"[{t}]"));
        }

        /// <summary>
        /// A token passes when it equals any buffered token and that token is younger than
        /// authTokenDuration, whether or not it is the newest. swiftResponseDto is set on both
        /// paths: a 401 response on failure and null on success.
        /// </summary>
        private bool IsRequestAuthenticated(IBodyWornRequestDto request, out ISwiftResponseDto swiftResponseDto)
        {
            bool isValidToken;
            lock (authTokenBuffer)
            {
                isValidToken = authTokenBuffer.Any(i => i.Value == request.AuthenticationDto.Token && i.Key.ElapsedMilliseconds < authTokenDuration.TotalMilliseconds);
            }
            if (!isValidToken)
            {
                swiftResponseDto = SetFailedResponseDto("Unauthorized. Token is invalid.", HttpStatusCode.Unauthorized);
                return false;
            }

            swiftResponseDto = null;
            return true;
        }

        private IRecordingTransferer GetRecordingTransferer(bool isCorrupt)
        {
            // A corrupt recording goes to the offload folder only when OffloadCorruptRecordings is
            // on; otherwise it uses the VMS transferer like any other recording. Each call creates
            // a new transferer.
            if(isCorrupt && systemSettings.OffloadCorruptRecordings)
            {
                return new FileRecordingTransferer(recordingDataStore, systemSettings.OffloadFolder);
            }
            return new RecordingTransferer(recordingDataStore);
            
        }

        /// <summary>
        /// Rotation with a one hour lifetime: the first call, at 0 min, issues token A, and a call
        /// at 20 min reuses A. At 35 min A is past half its life, so B is added, giving [A, B], and
        /// A still authenticates until 60 min. At 70 min B is 35 min old, so C is added and A is
        /// dropped, leaving [B, C]. Each token is 16 characters from PasswordGenerator.
        /// </summary>
        private void UpdateAuthenticationTokens()
        {
            lock (authTokenBuffer)
            {
                if (authTokenBuffer.IsEmpty() || authTokenBuffer.Last().Key.ElapsedMilliseconds > (authTokenDuration.TotalMilliseconds / 2))
                {
                    authTokenBuffer.Enqueue(new KeyValuePair<Stopwatch, string>(Stopwatch.StartNew(), new PasswordGenerator().Generate(16)));
                }

                if (authTokenBuffer.Count > 2)
                {
                    authTokenBuffer.Dequeue();
                }
            }
        }
    }
}
