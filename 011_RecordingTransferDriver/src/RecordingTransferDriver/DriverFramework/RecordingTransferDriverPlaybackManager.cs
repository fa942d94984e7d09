/*
 * Serves recorded clips from a local recording store to the video platform as playback. Create
 * registers a PlaybackData entry under a new Guid for one of three playback devices. MoveTo finds
 * the clip covering a requested time, marks it Transferring and opens it through InitClip.
 * Navigate and ReadData then step through the clip, with a media-type parser turning the current
 * position into frames. Destroy releases the parser and forgets the entry. Failure paths mark the
 * current clip's status as Error in the store, which is how a failed transfer is reported.
 */
using Telvonex.ApplicationTracking;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Recording;
using Telvonex.BodyWornCamera.User;
using Telvonex.BodyWornCamera.Util;
using RecordingTransferDriver.MediaHandler;
using RecordingTransferDriver.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data;
using VideoOS.Platform.DriverFramework.Managers;

namespace RecordingTransferDriver.DriverFramework
{
    public class RecordingTransferDriverPlaybackManager : PlaybackManager
    {
        /// <summary>
        /// Holds per-playback state keyed by the Guid returned from Create. Methods look their
        /// entry up with the indexer, so an unknown id raises KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Guid, PlaybackData> playbackManagerData;
        private readonly IRecordingDataStore recordingDataStore;

        public RecordingTransferDriverPlaybackManager(RecordingTransferDriverContainer container) : base(container)
        {
            this.playbackManagerData = new Dictionary<Guid, PlaybackData>();
            // All clips and their transfer statuses come from this one local store.
            this.recordingDataStore = new LocalRecordingDataStore(Constants.RecordingDataDirectory);
        }

        public override Guid Create(string deviceId)
        {
            try
            {
                this.MaxParallelDevices = 2;
                // Only the video, audio and metadata playback ids are accepted. Anything else is
                // logged, tracked and rethrown as NotSupportedException.
                if (deviceId != Constants.VideoPlayback.ToString()
                    && deviceId != Constants.AudioPlayback.ToString()
                    && deviceId != Constants.MetadataPlayback.ToString())
                {
                    throw new NotSupportedException("Not supported device");
                }
                var playbackId = Guid.NewGuid();
                this.playbackManagerData[playbackId] = new PlaybackData(deviceId);
                DriverLog.Debug($"Create:: PlaybackId: {playbackId}");
                return playbackId;
            }
            catch (Exception exception)
            {
                DriverLog.Error("Create Exception: ", exception);
                TrackerFactory.Instance.TrackError("Create Error", exception);
                throw;
            }
        }

        public override void Destroy(Guid playbackId)
        {
            try
            {
                // An unknown id throws here, and the destroy becomes a logged no-op because this
                // method never rethrows.
                DriverLog.Debug("Destroy:: " + playbackId + " ", this.playbackManagerData[playbackId]);
                // The parser holds the open clip file, so it is disposed before the entry is
                // dropped.
                if (playbackManagerData[playbackId].MediaParser != null)
                {
                    playbackManagerData[playbackId].MediaParser.Dispose();
                    playbackManagerData[playbackId].MediaParser = null;
                }

                playbackManagerData.Remove(playbackId);
                DriverLog.Debug("After Destroy " + playbackId.ToString());
            }
            catch (Exception exception)
            {
                DriverLog.Error("Destroy Exception: ", exception);
                TrackerFactory.Instance.TrackError("Destroy Error", exception);
            }
        }

        public override bool Navigate(Guid playbackId, NavigateCriteria navigateCriteria)
        {
            try
            {
                PlaybackData playbackData = playbackManagerData[playbackId];
                var newTimestamp = playbackData.CurrentPosition;

                // Only Next moves the position, to the entry's NextTimestamp. Every other
                // criterion leaves CurrentPosition unchanged and still returns true.
                switch (navigateCriteria)
                {
                    case NavigateCriteria.Next:
                        newTimestamp = playbackData.NextTimestamp;
                        break;
                    default:
                        break;
                }

                playbackData.CurrentPosition = newTimestamp;
                return true;
            }
            catch (Exception exception)
            {
                DriverLog.Error("Navigate Exception: ", exception);
                TrackerFactory.Instance.TrackError("Navigate Error", exception);
                var playbackData = playbackManagerData[playbackId];
                SetTransferError(this.recordingDataStore, playbackData);
                return false;
            }
        }

        public override PlaybackReadResponse ReadData(Guid playbackId)
        {
            bool lockTaken = false;
            // This lookup sits outside the try, so an unknown id throws straight to the caller
            // instead of returning null.
            PlaybackData playbackData = playbackManagerData[playbackId];

            try
            {
                // TryEnter without a timeout never waits. If another ReadData for this playback is
                // still running, lockTaken stays false and the transfer is failed instead of
                // queuing reads.
                Monitor.TryEnter(playbackData.ReadDataLock, ref lockTaken);

                if (lockTaken)
                {
                    try
                    {
                        // The previous SyncTime becomes this read's start time, and SyncTime
                        // advances to CurrentPosition before parsing. For example, with SyncTime
                        // at 10 s and CurrentPosition at 12 s, the parser gets 10 s and the next
                        // read will get 12 s.
                        var startTime = playbackData.SyncTime;
                        playbackData.SyncTime = playbackData.CurrentPosition;
                        MediaFrameParser mediaFrameParser;

                        // A new parser is created on every read, chosen by the entry's MediaType.
                        if (playbackData.MediaType == MediaTypeFlag.Metadata)
                        {
                            mediaFrameParser = new MetadataFrameParser();
                        }
                        else if (playbackData.MediaType == MediaTypeFlag.Audio)
                        {
                            mediaFrameParser = new AudioFrameParser();
                        }
                        else if (playbackData.MediaType == MediaTypeFlag.Video)
                        {
                            mediaFrameParser = new VideoFrameParser();
                        }
                        else
                        {
                            DriverLog.Error("Unsupported device type ", playbackData);
                            SetTransferError(recordingDataStore, playbackData);
                            return null;
                        }

                        return mediaFrameParser.GetPlaybackReadResponse(startTime, playbackData, out _);
                    }
                    catch (Exception exception)
                    {
                        DriverLog.Error("ReadData Exception: ", exception);
                        TrackerFactory.Instance.TrackError("Read Data Error", exception);

                        // Error has occured during read, report file to server.
                        if (playbackData.CurrentMediaClip != null)
                        {
                            SetTransferError(recordingDataStore, playbackData);
                        }

                        return null;
                    }
                }
                else
                {
                    SetTransferError(recordingDataStore, playbackData);
                    DriverLog.Error("Read thread already running, shutdown transfer");
                    TrackerFactory.Instance.TrackError("ReadData Congestion Detected");
                    return null;
                }
            }
            finally
            {
                // Exit is called only when TryEnter succeeded, so a refused attempt never releases
                // a lock it does not hold.
                if (lockTaken)
                {
                    Monitor.Exit(playbackData.ReadDataLock);
                }
            }
        }

        /// <summary>
        /// Throws when there is no current clip, which is why the catch blocks check
        /// CurrentMediaClip first. Otherwise it sets the clip's status for this media type to Error
        /// in the store.
        /// </summary>
        internal static void SetTransferError(IRecordingDataStore recordingDataStore, PlaybackData playbackData)
        {
            if (playbackData.CurrentMediaClip == null)
            {
                throw new Exception("Can't set transfer error since no current clip");
            }
            DriverLog.Debug(playbackData.MediaType.ToString() + " SetError " + (playbackData.CurrentMediaClip).ToString() + " ", playbackData);
            recordingDataStore.SetStatus(playbackData.CurrentMediaClip, playbackData.MediaType, MediaStatus.Error);
        }

        public override bool MoveTo(Guid playbackId, DateTime requestedTime, MoveCriteria moveCriteria)
        {
            try
            {
                var playbackData = playbackManagerData[playbackId];
                // The age check uses the local clock. A request older than
                // Constants.MaxRecordingAge throws, and the catch returns false.
                var limit = DateTime.Now;
                if ((limit - requestedTime) > Constants.MaxRecordingAge)
                {
                    throw new Exception("Requested time too old");
                }
                playbackData.RequestedStartTime = requestedTime;
                // The connected host name is parsed into the source id used to look up the clip.
                var hostName = (Container as RecordingTransferDriverContainer)
                    .ConnectionManager
                    .GetHostName();
                IUserSourceIdFactory userSourceIdFactory = new UserSourceIdFactory();
                var sourceId = userSourceIdFactory.Parse(hostName);
                playbackData.CurrentMediaClip = recordingDataStore.FindMediaClip(
                    sourceId,
                    requestedTime,
                    playbackData.MediaType);

                // When no clip is found or its file is missing, the move ends with false.
                if (playbackData.CurrentMediaClip == null)
                {
                    DriverLog.Error("No recording match time: " + requestedTime.ToLogFormat() + " " + $"(source: {sourceId}), type {playbackData.MediaType}");
                    SetTransferError(recordingDataStore, playbackData);
                    return false;
                }

                if (!System.IO.File.Exists(playbackData.CurrentMediaClip.FileLocation))
                {
                    DriverLog.Error("File does not exist : Filepath :" + playbackData.CurrentMediaClip.FileLocation + $" {requestedTime.ToLogFormat()} (source: {sourceId})");
                    SetTransferError(recordingDataStore, playbackData);
                    return false;
                }
                // Status is set to Transferring before the file is opened, so a failure in
                // InitClip still leaves a clip for the catch to mark as Error.
                recordingDataStore.SetStatus(playbackData.CurrentMediaClip, playbackData.MediaType, MediaStatus.Transferring);
                playbackData.CurrentMediaClip = this.InitClip(playbackId);

                // Playback starts at the clip's own start time, not at the requested time, even
                // when the request falls inside the clip.
                playbackData.CurrentPosition = playbackData.CurrentMediaClip.StartTimeUtc;
                DriverLog.Debug("Clip to transfer Requested Time " + playbackData.RequestedStartTime.ToLogFormat(), playbackData);
                return true;
            }
            catch (Exception exception)
            {
                DriverLog.Error("Move To Exception: ", exception);
                TrackerFactory.Instance.TrackError("Move To Error", exception, $"RequestedTime = {requestedTime}");
                var playbackData = playbackManagerData[playbackId];
                if (playbackData.CurrentMediaClip != null)
                {
                    SetTransferError(recordingDataStore, playbackData);
                }
                return false;
            }
        }

        /// <summary>
        /// Prepares the entry's current clip for reading. For video and audio, any open MediaParser
        /// is replaced by one on the clip file, and the flag tells it whether to read video. For
        /// metadata, the whole file is read into MetadataList at once and then closed. Returns the
        /// same clip.
        /// </summary>
        private MediaClip InitClip(Guid playbackId)
        {
            PlaybackData playbackData = playbackManagerData[playbackId];
            MediaClip mediaClip = playbackData.CurrentMediaClip;
            if (playbackData.DeviceId == Constants.VideoPlayback.ToString() || playbackData.DeviceId == Constants.AudioPlayback.ToString())
            {
                if (playbackData.MediaParser != null)
                {
                    playbackData.MediaParser.Dispose();
                    playbackData.MediaParser = null;
                }
                playbackData.MediaParser = new Mediaparser.MediaParser(mediaClip.FileLocation, playbackData.MediaType == MediaTypeFlag.Video);
            }
            else if (playbackData.DeviceId == Constants.MetadataPlayback.ToString())
            {
                IMetadataTransferFileService metadataFileService = new MetadataTransferFileService();
                using (System.IO.Stream stream = System.IO.File.OpenRead(mediaClip.FileLocation))
                    playbackData.MetadataList = metadataFileService.ReadData(stream);
            }
            else
            {
                throw new NotSupportedException("Not supported device");
            }

            return mediaClip;
        }

        /// <summary>
        /// Always returns an empty list, so no sequences are reported for any playback.
        /// </summary>
        public override ICollection<SequenceEntry> GetSequences(Guid playbackId, SequenceType sequenceType, DateTime dateTime, TimeSpan maxTimeBefore, int maxCountBefore, TimeSpan maxTimeAfter, int maxCountAfter)
        {
            try
            {
                return new List<SequenceEntry>();
            }
            catch (Exception exception)
            {
                DriverLog.Error("GetSequences Exception: ", exception);
                TrackerFactory.Instance.TrackError("GetSequences Error", exception);
                throw;
            }
        }
    }
}
