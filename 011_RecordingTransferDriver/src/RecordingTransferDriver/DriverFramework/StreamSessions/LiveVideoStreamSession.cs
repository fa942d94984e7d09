/*
 * Pulls H.264 frames from an RTP frame buffer and turns each into a video header plus payload for
 * the live stream, with the buffer feed switched on from construction until Close. Each call waits
 * up to the timeout for one item; a frame gets a corrected UTC timestamp, a sequence number and
 * the last sync frame time, while stop markers reset counters. Timing state carries between calls,
 * so frames must be read one at a time in order.
 */
using System;
using Telvonex.BodyWornCamera.WebRTC.RTPBuffer;
using RecordingTransferDriver.Util;
using VideoOS.Platform.DriverFramework.Data;

namespace RecordingTransferDriver.DriverFramework.StreamSessions
{
    internal class LiveVideoStreamSession : LiveStreamSession
    {

        private readonly RTPMediaFrameBuffer rtpMediaFrameBuffer;
        /// <summary>
        /// Sequence number for the next frame; restarts at 0 on a new session or a stop marker.
        /// </summary>
        private int sequenceNumber;

        private uint previousRtpTime;
        private DateTime previousUtcTime;

        private int gopCounter;

        /// <summary>
        /// Time of the most recent sync frame, written as TimestampSync; MinValue until one
        /// arrives.
        /// </summary>
        private DateTime lastSyncFrameTime = DateTime.MinValue;

        public LiveVideoStreamSession(Guid sessionId,RTPMediaFrameBuffer rtpMediaFrameBuffer) : base(sessionId)
        {
            this.rtpMediaFrameBuffer = rtpMediaFrameBuffer;
            this.lastSyncFrameTime = DateTime.MinValue;
            this.rtpMediaFrameBuffer.FeedEnabled= true;
        }



        public override void Close()
        {
            base.Close();
            // Turns the buffer feed off, undoing the constructor's switch.
            this.rtpMediaFrameBuffer.FeedEnabled = false;
        }


        protected override bool GetLiveFrameInternal(TimeSpan timeout, out BaseDataHeader header, out byte[] h264Data)
        {
            return this.GenerateLiveImage(out header, out h264Data, timeout);
        }




        private bool GenerateLiveImage(out BaseDataHeader header, out byte[] h264Data, TimeSpan timeout)
        {
            // The timeout is truncated to whole milliseconds, so 2.7 ms waits 2 ms; a null result
            // means nothing arrived in time.
            RTPFrameData rtpData = rtpMediaFrameBuffer.GetRTPData((int)timeout.TotalMilliseconds);

            if (rtpData != null)
            {
                if (rtpData.Type is RTPFrameDataType.RTPFrame)
                {
                    DateTime utcTime = rtpData.UtcTime;
                    if (rtpData.IsSyncFrame == true)
                    {
                        this.gopCounter = 0;
                    }
                    else
                    {
                        this.gopCounter++;
                    }

                    // Frame times more than five minutes from the PC clock are replaced: timeDiff
                    // is now minus frame time, so utcTime plus timeDiff equals now, and that
                    // offset is also passed to the buffer. A frame stamped 10 minutes behind gets
                    // now and an offset of +10 minutes.
                    if (utcTime > System.DateTime.UtcNow.AddMinutes(5) || utcTime < System.DateTime.UtcNow.AddMinutes(-5))
                    {
                        //use Pc local time if video send a bad time
                        DateTime utcNow = System.DateTime.UtcNow;
                        TimeSpan timeDiff = utcNow.Subtract(utcTime);
                        DriverLog.Error($"Video time diff to large {timeDiff} use local PC time " + $"targetId: " + this.rtpMediaFrameBuffer.TargetId + ".");
                        utcTime = utcTime + timeDiff;
                        this.rtpMediaFrameBuffer.AddRTCPOffset(timeDiff);
                    }



                    // A new session clears timing and counters, so this frame is numbered 0 and is
                    // not compared with an earlier time.
                    if (rtpData.NewSession == true)
                    {
                        DriverLog.Debug("New VIDEO Session targetId: " + rtpMediaFrameBuffer.TargetId );

                        this.previousUtcTime = DateTime.MinValue;
                        this.previousRtpTime = 0;
                        this.sequenceNumber = 0;
                        this.lastSyncFrameTime = DateTime.MinValue;
                    }
                    else if (utcTime.Subtract(this.previousUtcTime).TotalMilliseconds < 1)
                    {
                        // Keeps frame times strictly rising: a frame less than 1 ms after the
                        // previous one gets previous plus 1 ms, so previous 12:00:00.500 and new
                        // 12:00:00.490 becomes 12:00:00.501.
                        utcTime = this.previousUtcTime.AddMilliseconds(1);
                    }

                    // Update the last sync frame timestamp
                    if (rtpData.IsSyncFrame == true)
                    {
                        this.lastSyncFrameTime = utcTime;
                    }

                    // Only the first frame of a new session is logged, before the sequence number
                    // is advanced.
                    if (rtpData.NewSession == true)
                    {
                        LogFrameData(rtpData, utcTime, this.sequenceNumber);
                    }

                    // Copy data.
                    h264Data = rtpData.PayloadData;

                    // Copy drawing header.
                    VideoHeader result = new VideoHeader() { CodecType = (uint)VideoOS.Platform.Data.CodecTypeEnum.H264 };
                    // Post-increment: this frame takes the current number and the next frame gets
                    // one more.
                    result.SequenceNumber = this.sequenceNumber++;
                    result.Length = (ulong)rtpData.PayloadData.Length;
                    result.TimestampFrame = utcTime;
                    result.TimestampSync = this.lastSyncFrameTime;
                    result.SyncFrame = rtpData.IsSyncFrame;
                    header = result;

                    this.previousUtcTime = utcTime;
                    // The previous RTP time is read only by the log's RTP difference.
                    this.previousRtpTime = rtpData.Time;
                    return true;
                }
                else if (rtpData.Type is RTPFrameDataType.Stop)
                {
                    // A stop marker resets sequence and sync time but keeps the previous UTC time,
                    // so the next frame is still clamped against it unless it flags a new session.
                    DriverLog.Debug("Video RTPFrameDataType.Stop targetId: " + this.rtpMediaFrameBuffer.TargetId);
                    this.sequenceNumber = 0;
                    this.lastSyncFrameTime = DateTime.MinValue;
                    return NoData(out header, out h264Data);
                }
                else
                {
                    return NoData(out header, out h264Data);
                }

            }
            else
            {
                return NoData(out header, out h264Data);
            }
        }




        private void LogFrameData(RTPFrameData rtpData, DateTime utcTime, int sequence)
        {
            DriverLog.Debug($"targetId: " + this.rtpMediaFrameBuffer.TargetId + $" H264 frame " +
                             $"GOP {this.gopCounter} " +
                             $"IsSyncFrame {rtpData.IsSyncFrame} " +
                             $"Length {rtpData.PayloadData.Length} " +
                             $"Time diff {utcTime.Subtract(this.previousUtcTime).TotalMilliseconds} " +
                             $"Time diff Real {DateTime.UtcNow.Subtract(utcTime).TotalMilliseconds} " +
                             $"RTP diff {rtpData.Time - this.previousRtpTime} " +
                             $"Used time " + utcTime.ToString("MM/dd/yyyy hh:mm:ss.fff tt") + " " +
                             $"Rtp Time {rtpData.Time} " +
                             $"Rtp Diff {rtpData.Time - this.previousRtpTime}");
        }
    }

}
