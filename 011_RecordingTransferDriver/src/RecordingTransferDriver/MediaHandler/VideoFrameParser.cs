/*
 * Returns one GOP of video frames per call from the shared media parser. GetGOP reads samples
 * until one is flagged as last of its GOP or is not data, stamping each frame with a running frame
 * time and with CurrentPosition as the GOP's sync time. The first sample of a stream shifts
 * CurrentPosition by its start time and may fast-forward to the requested start. The caller then
 * handles end of stream, read errors and clip end, and otherwise sets the next timestamp from the
 * GOP's span in sample ticks.
 */
using System;
using System.Collections.Generic;
using Telvonex.BodyWornCamera.Util;
using RecordingTransferDriver.Mediaparser;
using RecordingTransferDriver.Util;
using VideoOS.Platform.DriverFramework.Data;

namespace RecordingTransferDriver.MediaHandler
{
    /// <summary> Returns a gop of frames, if one frame add a timestamp diff, fastforward, etc
    /// </summary>
    public class VideoFrameParser : MediaFrameParser
    {
    
        public override PlaybackReadResponse GetPlaybackReadResponse(DateTime prevSyncTime, PlaybackData playbackData, out DateTime nextTimestamp)
        {
            ulong syncStartTime = 0;
            // MinValue is what the caller gets on every path that returns before the final
            // computation, except end of stream.
            nextTimestamp = DateTime.MinValue;
            if (playbackData.EndTransfer)
            {
                DriverLog.Debug($"No more clips to transfer return ", playbackData);
                return null;
            }

            var currentFrameTime = playbackData.CurrentPosition;
            var gopOfFrames = GetGOP(playbackData, out currentFrameTime, out syncStartTime, out var videoData);
            // Null comes only from a fast-forward that hit end of stream.
            if (gopOfFrames == null) return null;

            // Checked before the error case so frames read before the end are still returned
            // unless they lie past the clip end.
            if (videoData.MediaType == MediaTypeDef.MediaType.EndOfStream)
            {
                return SetEndOfStream(playbackData, gopOfFrames, ref currentFrameTime, ref nextTimestamp, ref prevSyncTime);
            }

            // An error sample ends GetGOP's loop like end of stream does; the frames already read
            // are discarded by the throw.
            if (videoData.MediaType == MediaTypeDef.MediaType.Error)
            {
                DriverLog.Error($"Error reading video data ", playbackData);
                throw new Exception("Error reading video data");
            }

            if (playbackData.CurrentPosition >= playbackData.CurrentMediaClip.EndTimeUtc)
            {   // if next clip (gop) is starting on same time as we set out to stop
                DriverLog.Debug($"Close stream over time ", playbackData);
                return null;
            }

            // set timestamp for next frame
            nextTimestamp = playbackData.CurrentPosition + TimeSpan.FromTicks((long)(videoData.StopTime - syncStartTime));
            // The next timestamp is CurrentPosition plus last StopTime minus syncStartTime in
            // ticks, e.g. 0 and 5,000,000 give 0.5 s later; CurrentPosition itself is not advanced
            // here.
            return CreatePlaybackReadResponse(playbackData, nextTimestamp, prevSyncTime, gopOfFrames);
        }

        /// <summary>
        /// Frame sequence numbers restart at 0 for each GOP; syncStartTime keeps the StartTime of
        /// the last sync frame seen, or 0 if there is none.
        /// </summary>
        private ICollection<PlaybackFrame> GetGOP(PlaybackData playbackData, out DateTime currentFrameTime, out ulong syncStartTime, out MediaData videoData)
        {
            var videoSeq = 0;
            ICollection<PlaybackFrame> gopOfFrames = new List<PlaybackFrame>();
            currentFrameTime = playbackData.CurrentPosition;
            syncStartTime = 0;
            do
            {
                videoData = playbackData.MediaParser.GetSample();

                if (videoData.FirstSample)
                {
                    videoData = GetFirstSample(videoData, playbackData, out currentFrameTime);
                    if (videoData == null)
                    {
                        return null;
                    }
                }

                if (videoData.IsSyncFrame)
                {
                    syncStartTime = videoData.StartTime;
                }
                // Only data samples become frames; an end-of-stream or error sample ends the loop
                // without adding one.
                if (videoData.MediaType == MediaTypeDef.MediaType.MediaData)
                {
                    VideoHeader header = new VideoHeader
                    {
                        CodecType = 10,
                        SequenceNumber = videoSeq++,
                        Length = (ulong)videoData.SampleArray.Length,
                        TimestampFrame = currentFrameTime,
                        TimestampSync = playbackData.CurrentPosition,
                        SyncFrame = videoData.IsSyncFrame
                    };

                    gopOfFrames.Add(new PlaybackFrame
                    {
                        Data = videoData.SampleArray,
                        Header = header,
                        AnyMotion = true //we don't do any motion detection, hard coded
                    });
                    // Frame time advances per frame while TimestampSync stays at the GOP's
                    // CurrentPosition.
                    currentFrameTime += videoData.Duration;
                }
            } while (videoData.MediaType == MediaTypeDef.MediaType.MediaData && !videoData.IsLastFrameOfGop);

            return gopOfFrames;
        }

        /// <summary>
        /// StartTime is in 100-ns ticks; the shifted position becomes both CurrentPosition and the
        /// first frame time. After a fast-forward the position is set from its result even when it
        /// returned null, which GetGOP then passes up as null.
        /// </summary>
        private MediaData GetFirstSample(MediaData videoData, PlaybackData playbackData, out DateTime currentFrameTime)
        {
            var startTime = (long)videoData.StartTime;
            if (startTime == 10000) // a driver weirdness, since first gop for the first interchange (file) has always starTime 10000
            {
                startTime = 0;
            }
            DriverLog.Debug($"Adjust video time Start time {startTime / 10000}ms", playbackData);

            currentFrameTime = playbackData.CurrentPosition = playbackData.CurrentPosition + TimeSpan.FromTicks(startTime);
            DriverLog.Debug($"Adjust video time New CurrentPossition{playbackData.CurrentPosition.ToLogFormat()}", playbackData);

            // fast forward to correct time
            if (playbackData.RequestedStartTime > playbackData.CurrentPosition)
            {
                videoData = FastForwardToCorrectPosition(videoData, playbackData.RequestedStartTime, playbackData, ref currentFrameTime);
                playbackData.CurrentPosition = currentFrameTime;
            }
            return videoData;
        }

        /// <summary>
        /// nextTimestamp becomes the time just after the last frame and EndTransfer is set either
        /// way; the GOP is returned only if that time is not past the clip end.
        /// </summary>
        private PlaybackReadResponse SetEndOfStream(PlaybackData playbackData, ICollection<PlaybackFrame> gopOfFrames, ref DateTime currentFrameTime, ref DateTime nextTimestamp, ref DateTime prevSyncTime)
        {
            nextTimestamp = currentFrameTime;
            playbackData.EndTransfer = true;
            if (currentFrameTime > playbackData.CurrentMediaClip.EndTimeUtc) // if true no need to return more
            {
                DriverLog.Debug($"Past end time, throw GOP", playbackData);
                return null;
            }
            DriverLog.Debug($"EndOfStream video return next loop videoData start time {currentFrameTime.ToLogFormat()} ", playbackData);

            return CreatePlaybackReadResponse(playbackData, nextTimestamp, prevSyncTime, gopOfFrames);
        }
    }
}
