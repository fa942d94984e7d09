/*
 * Shared base for the audio, video and metadata parsers, each producing one PlaybackReadResponse
 * per call. Fast-forward reads and discards samples from PlaybackData.MediaParser until past a
 * destination time and then on to a sync frame, returning that frame for the caller to emit.
 * CreatePlaybackReadResponse records the next timestamp on PlaybackData even when it returns null.
 */
using System;
using System.Collections.Generic;
using Telvonex.BodyWornCamera.Util;
using RecordingTransferDriver.Mediaparser;
using RecordingTransferDriver.Util;
using VideoOS.Platform.DriverFramework.Data;

namespace RecordingTransferDriver.MediaHandler
{
    public abstract class MediaFrameParser
    {
        public abstract PlaybackReadResponse GetPlaybackReadResponse(DateTime prevSyncTime,
     PlaybackData playbackData, out DateTime nextTimestamp);

        /// <summary>
        /// The incoming ref value is ignored; counting restarts at CurrentPosition plus the current
        /// sample's duration. Example: position 0, destination 100 ms and 40 ms samples give 40,
        /// 80, 120, then the next sample is read and, if it is not a sync frame, reading continues
        /// until one is found. Null means end of stream.
        /// </summary>
        protected virtual MediaData FastForwardToCorrectPosition(MediaData mediaData, DateTime destinationTime, PlaybackData playbackData, ref DateTime currentTime)
        {
            currentTime = playbackData.CurrentPosition;
            var diffTime = currentTime.Subtract(destinationTime);
            DriverLog.Debug($"Data is already written on this position fastforward to correct time Time diff " + diffTime.ToLogFormat() + " ms" + playbackData);

            currentTime = currentTime + mediaData.Duration;

            // Fast through shorter gops
            while (currentTime <= destinationTime)
            {
                mediaData = FastForwardGetMediaData(playbackData);
                if (mediaData == null)
                {
                    return null;
                }
                currentTime = currentTime + mediaData.Duration;
            }

            // Fast through to the next syncframe with longer gops
            mediaData = FastForwardGetMediaData(playbackData);
            if (mediaData == null) return null;
            while (!mediaData.IsSyncFrame)
            {
                mediaData = FastForwardGetMediaData(playbackData);
                if (mediaData == null)
                {
                    return null;
                }
                currentTime = currentTime + mediaData.Duration;
            }
            DriverLog.Debug($"Fastforward finished  {currentTime.ToLogFormat()} destinationTime {destinationTime.ToLogFormat()}");

            return mediaData;
        }

        /// <summary>
        /// Error throws and end of stream becomes null, so each fast-forward step stops with one
        /// null check.
        /// </summary>
        protected virtual MediaData FastForwardGetMediaData(PlaybackData playbackData)
        {
            MediaData mediaData = playbackData.MediaParser.GetSample();
            if (mediaData.MediaType == MediaTypeDef.MediaType.Error)
            {
                DriverLog.Error($"Error reading media data ", playbackData);
                throw new Exception("Error reading media data");
            }
            if (mediaData.MediaType == MediaTypeDef.MediaType.EndOfStream)
            {
                DriverLog.Debug($"Fastforward end of stream, could not find position ", playbackData);
                return null;
            }
            return mediaData;
        }

        protected virtual PlaybackReadResponse CreatePlaybackReadResponse(PlaybackData playbackData, 
            DateTime nextTimestamp, DateTime prevSyncTime, ICollection<PlaybackFrame> frames)
        {
            // Store for efficiency. Avoid extra disk reads.
            playbackData.NextTimestamp = nextTimestamp;
            // Only return if there is something to return
            if (frames != null && frames.Count > 0)
            {
                // SequenceNumber is fixed at 0 and Previous is the caller's prevSyncTime passed
                // through unchanged.
                return new PlaybackReadResponse
                {
                    SequenceNumber = 0,
                    Next = playbackData.NextTimestamp,
                    Previous = prevSyncTime,
                    Frames = frames,
                };
            }
            return null;
        }
    }

}
