/*
 * Provides a bounded, thread-safe queue of media frames that a consumer reads with a timeout,
 * turning each frame's RTP timestamp into UTC from the latest RTCP reference. Subclasses call
 * AddRTPFrame, AddRTCPData supplies the reference, and Stop enqueues a stop marker. GetRTPData
 * waits first for a reference, then for a frame. Frame state and reference state have separate
 * locks, each paired with a manual reset event that wakes a waiting reader. NewSession clears both
 * and marks the next frame as the start of a session.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Telvonex.BodyWornCamera.WebRTC.RTPBuffer
{
    public abstract class RTPMediaFrameBuffer: IDisposable
    {
        readonly IList<RTPFrameData> rtpFrameBuffer;
        /// <summary>
        /// Signaled whenever a frame or marker is added, and reset by the reader once it finds the
        /// queue empty.
        /// </summary>
        ManualResetEvent rtpDataEvent = new ManualResetEvent(false);
        object rtpFrameBufferLock = new object();
        WebRtcLog webRtcLog;
        int maxBufferSize;
        /// <summary>
        /// True until the first frame after construction or NewSession is queued.
        /// </summary>
        bool newSession;
        RTCPData rTCPData;
        ManualResetEvent rTCPDataEvent = new ManualResetEvent(false);
        readonly object rTCPDataLock = new object();
        bool disposedValue;
        private bool logFullBuffer;
        /// <summary>
        /// Accumulated by AddRTCPOffset and added to every converted frame time.
        /// </summary>
        private TimeSpan rtcpOffset = TimeSpan.Zero;

        public RTPMediaFrameBuffer(int maxBufferSize)
        {
            this.maxBufferSize = maxBufferSize;
            this.rtpFrameBuffer = new List<RTPFrameData>();
            this.rTCPData = null;
            this.newSession = true;
            TargetId = string.Empty;
            this.logFullBuffer = true;
            FeedEnabled = false;
        }

        public string TargetId { get; private set; }
        public bool FeedEnabled { get; set; }

        public void NewSession(CancellationToken ct, string targetId, WebRtcLog webRtcLog)
        {
            lock (rtpFrameBufferLock)
            {
                // The frame lock is taken first, then the RTCP lock. The reference is cleared, so
                // frames of the new session wait for a new AddRTCPData call.
                lock (rTCPDataLock)
                {
                    this.webRtcLog = webRtcLog;
                    TargetId = targetId;
                    this.rtpFrameBuffer.Clear();
                    this.rTCPData = null;
                    // Each event is signaled and then reset, which leaves both non-signaled for
                    // the new session.
                    rtpDataEvent.Set();
                    rTCPDataEvent.Set();
                    rtpDataEvent.Reset();
                    rTCPDataEvent.Reset();
                    this.newSession = true;
                }
            }
        }

        public RTPFrameData GetRTPData(int millisecondsTimeout)
        {
            // Frames cannot be timed without a reference, so the reader first waits up to the
            // timeout for RTCP data.
            var rTCPData = GetRTCPData(millisecondsTimeout);
            if (rTCPData == null)
            {
                lock (rtpFrameBufferLock)
                {
                    // Without a reference, only a Stop marker can be delivered. It is pulled out
                    // from anywhere in the queue while the frames stay queued.
                    for (int i = 0; i < this.rtpFrameBuffer.Count; i++)
                    {
                        if (this.rtpFrameBuffer[i].Type == RTPFrameDataType.Stop)
                        {
                            RTPFrameData stopData = this.rtpFrameBuffer[i];
                            this.rtpFrameBuffer.RemoveAt(i);
                            return stopData;
                        }
                    }
                }
                return null;
            }

            // No lock wrapping this will block new data from coming in.
            lock (rtpFrameBufferLock)
            {
                RTPFrameData data = GetRTPData(rTCPData);
                if (data != null)
                {
                    return data;
                }
                // The reset happens under the lock, so a frame added after this point sets the
                // event again and the wait below returns early.
                rtpDataEvent.Reset(); // Sign rtpFrame buffer is empty
            }
            
            // The whole call can wait up to twice the timeout: once for the reference and once for
            // a frame.
            WaitHandle.WaitAny(new WaitHandle[] { rtpDataEvent }, millisecondsTimeout);
            
            lock (rtpFrameBufferLock)
            {
                // Returns null if nothing arrived during the wait.
                return GetRTPData(rTCPData);
            }
        }

        public void AddRTCPData(RTCPData rtcp)
        {
            lock (rTCPDataLock)
            {
                // Only the latest reference is kept, and readers do not consume it, so every later
                // frame uses it until it is replaced or NewSession clears it.
                this.rTCPData = rtcp;
                rTCPDataEvent.Set();
            }
        }

        // Add time difference between local machine and media source
        public void AddRTCPOffset(TimeSpan diff)
        {
            lock (rTCPDataLock)
            {
                // Offsets add up across calls rather than replacing each other.
                this.rtcpOffset += diff;
            }
        }

        public void Stop()
        {
            lock (rtpFrameBufferLock)
            {
                // The marker is added even when the buffer is full, so a stop is not lost. The
                // event is only set while the handles are not disposed.
                rtpFrameBuffer.Add(new RTPFrameData(RTPFrameDataType.Stop));
                if (!disposedValue)
                {
                    rtpDataEvent.Set();
                }
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    rtpDataEvent.Dispose();
                    rTCPDataEvent.Dispose();
                }
                
                disposedValue = true;
            }
        }

        protected void AddRTPFrame(uint timestamp, byte[] payload, int clockRate, int channelCount, bool isKeyFrame)
        {
            lock (rtpFrameBufferLock)
            {
                // When the buffer is full, the new frame is dropped rather than evicting older
                // ones. The warning is logged once, and again only after a frame has been accepted
                // in between.
                if (this.rtpFrameBuffer.Count < this.maxBufferSize)
                {
                    // Reset log message for next occurrence
                    this.logFullBuffer = true;

                    this.rtpFrameBuffer.Add(new RTPFrameData(RTPFrameDataType.RTPFrame, timestamp, payload, clockRate, channelCount, isKeyFrame, newSession));
                    this.newSession = false;
                }
                else
                {
                    // To avoid high speed logging when buffer is full
                    if (this.logFullBuffer)
                    {
                        this.webRtcLog.Debug($"Warning buffer is full {this.GetType().Name}");
                        this.logFullBuffer = false;
                    }
                }

                // The event is set even when the frame was dropped; a full queue still holds data
                // for a waiting reader.
                this.rtpDataEvent.Set();
            }
        }

        RTCPData GetRTCPData(int millisecondsTimeout)
        {
            lock (rTCPDataLock)
            {
                // The reference is returned without being removed.
                if (rTCPData != null)
                {
                    return rTCPData;
                }
                // The reset happens under the lock so that an AddRTCPData call after this point is
                // not missed by the wait.
                rTCPDataEvent.Reset();
            }
            
            WaitHandle.WaitAny(new WaitHandle[] { rTCPDataEvent }, millisecondsTimeout);
            
            lock (rTCPDataLock)
            {
                if (rTCPData != null)
                {
                    return rTCPData;
                }

                return null;
            }
        }

        RTPFrameData GetRTPData(RTCPData rtcpData)
        {
            // Callers must hold the frame lock. The head item is removed, and only media frames
            // get a UTC time; markers pass through unchanged.
            if (this.rtpFrameBuffer.Count > 0)
            {
                RTPFrameData frameData = this.rtpFrameBuffer[0];
                this.rtpFrameBuffer.RemoveAt(0); // Remove from buffer
                if (frameData.Type == RTPFrameDataType.RTPFrame)
                {
                    frameData.UtcTime = RtpToUtcTime.Convert(rtcpData, frameData.Time, frameData.ClockRate).Add(rtcpOffset);
                }

                return frameData;
            }
            
            return null;
        }
    }
}
