/*
 * Turns audio samples from the shared media parser into driver playback frames, batching as many
 * as possible per call. GetPlaybackReadResponse keeps calling GetSample until the stream ends, the
 * clip end is reached or 30 seconds of wall-clock time pass. Each sample advances
 * PlaybackData.CurrentPosition by its duration. The first sample of a stream shifts the position
 * by its start time and may fast-forward to the requested start through the base class.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Telvonex.BodyWornCamera.Util;
using RecordingTransferDriver.Mediaparser;
using RecordingTransferDriver.Util;
using VideoOS.Platform.DriverFramework.Data;
using static RecordingTransferDriver.Mediaparser.MediaTypeDef;

namespace RecordingTransferDriver.MediaHandler
{
    public class AudioFrameParser : MediaFrameParser
    {
        /// <summary>
        /// Wall-clock limit per call; when it passes, the frames gathered so far are returned and
        /// the next call resumes from the advanced position.
        /// </summary>
        private const int LoopTimeoutMs = 30000;

        public override PlaybackReadResponse GetPlaybackReadResponse(DateTime prevSyncTime,
            PlaybackData playbackData, out DateTime nextTimestamp)
        {
            ICollection<PlaybackFrame> frames = new List<PlaybackFrame>();
            nextTimestamp = playbackData.CurrentPosition;
            // Once set, no further reads happen, nextTimestamp stays at the current position and
            // null signals no data.
            if (playbackData.EndTransfer)
            {
                DriverLog.Debug($"End of data transfer");
                return null;
            }

            var timeCounter = Stopwatch.StartNew();

            MediaData audioData;
            do
            {
                audioData = playbackData.MediaParser.GetSample();

                // The transfer is marked finished before throwing, so a later call returns null
                // instead of reading again.
                if (audioData.MediaType == MediaType.Error)
                {
                    DriverLog.Error($"Error reading Audio data ", playbackData);
                    playbackData.EndTransfer = true;
                    throw new Exception("Error reading Audio data");
                }
                // Whatever was batched is returned; with no frames CreatePlaybackReadResponse
                // gives null but still records nextTimestamp.
                if (audioData.MediaType == MediaType.EndOfStream)
                {
                    DriverLog.Debug($"EndOfStream ", playbackData);
                    playbackData.EndTransfer = true;
                    return CreatePlaybackReadResponse(playbackData, nextTimestamp, prevSyncTime, frames);
                }

                // Example: position 10:00:00.040, a 20 ms sample and clip end 10:00:00.050 give
                // .060, so this sample is dropped, the position still moves to .060 and only the
                // earlier frames are returned.
                var advance = playbackData.CurrentPosition + audioData.Duration;
                // Have we reached the end?
                if (advance >= playbackData.CurrentMediaClip.EndTimeUtc)
                {
                    DriverLog.Debug($"Audio stop time {advance.ToLogFormat()}" +
                               $" is past clipEndTime {playbackData.CurrentMediaClip.EndTimeUtc.ToLogFormat()}, discard clip and stop job ", playbackData);
                    playbackData.EndTransfer = true;
                    nextTimestamp = playbackData.CurrentPosition += audioData.Duration;
                    return CreatePlaybackReadResponse(playbackData, nextTimestamp, prevSyncTime, frames);
                }

                if (audioData.FirstSample)
                {
                    // This first packet may be associated with a special case that has to be handled by the media player. First packet start time 
                    // is 10000 and not 0 if the recording has a separate audio stream and no video stream.
                    audioData = GetFirstSample(audioData, playbackData);
                    // Null means the stream ended during fast-forward; the call returns null
                    // without setting EndTransfer.
                    if (audioData == null)
                    {
                        return null;
                    }
                }

                // Convert the read sample into a driver audio frame.
                frames.Add(CreateFrame(playbackData, audioData));

                // The frame was stamped with the position before this advance, so consecutive
                // frames are spaced by their durations.
                nextTimestamp = playbackData.CurrentPosition += audioData.Duration;

            } while (timeCounter.ElapsedMilliseconds < LoopTimeoutMs);

            DriverLog.Debug($"Timeout, return retreived frames so far");
            return CreatePlaybackReadResponse(playbackData, nextTimestamp, prevSyncTime, frames);
        }

        /// <summary>
        /// The sequence number lives on PlaybackData, so it keeps counting across calls;
        /// SampleCount halves the byte length, e.g. 3200 bytes give 1600.
        /// </summary>
        private PlaybackFrame CreateFrame(PlaybackData playbackData, MediaData audioData)
        {
            var header = new AudioHeader
            {
                CodecType = 18,
                SequenceNumber = playbackData.AudioSequenceNumber++,
                Length = (ulong)audioData.SampleArray.Length,
                CodecSubtype = 0,
                Timestamp = playbackData.CurrentPosition,
                ChannelCount = audioData.MediaTypeAudioData.Channels,
                BitsPerSample = audioData.MediaTypeAudioData.BitsPerSample,
                Frequency = audioData.MediaTypeAudioData.SamplesPerSec,
                SampleCount = audioData.SampleArray.Length / 2
            };

            return new PlaybackFrame { Data = audioData.SampleArray, Header = header, AnyMotion = true };
        }

        /// <summary>
        /// StartTime is in 100-ns ticks (10000 ticks is 1 ms, hence the division in the log); the
        /// base fast-forward restarts from CurrentPosition and returns the sample to emit, or null
        /// at end of stream.
        /// </summary>
        private MediaData GetFirstSample(MediaData audioData, PlaybackData playbackData)
        {
            DriverLog.Debug($"Adjust audio time Start time {audioData.StartTime / 10000}ms", playbackData);
            playbackData.CurrentPosition += TimeSpan.FromTicks((long)audioData.StartTime);
            DriverLog.Debug($"Adjust audio time New CurrentPossition{playbackData.CurrentPosition.ToLogFormat()}", playbackData);

            if (playbackData.RequestedStartTime > playbackData.CurrentPosition)
            {
                var currentTime = playbackData.CurrentPosition;
                audioData = FastForwardToCorrectPosition(audioData, playbackData.RequestedStartTime, playbackData, ref currentTime);
                if (audioData == null)
                {
                    return null;
                }
                // Only written after a successful fast-forward, so a null result leaves the
                // position at the shifted start.
                playbackData.CurrentPosition = currentTime;
            }
            return audioData;
        }
    }
}
