/*
 * Feeds live AAC audio from the shared RTP frame buffer to the driver framework. Each call waits
 * up to the timeout for one RTP entry. An audio frame has its UTC time checked and made strictly
 * increasing, gets a 7-byte ADTS header in front, and is returned with an AudioHeader and a
 * running sequence number. Stop entries and other entries yield no data. The previous RTP and UTC
 * times carry over between frames and are reset when the buffer marks a new session; the buffer's
 * feed is on while the session is open.
 */
using Telvonex.BodyWornCamera.WebRTC.RTPBuffer;
using RecordingTransferDriver.Util;
using System;
using System.Collections.Generic;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data;

namespace RecordingTransferDriver.DriverFramework.StreamSessions
{
    class LiveAudioStreamSession : LiveStreamSession
    {
        private readonly AudioRTPMediaFrameBuffer rtpMediaFrameBuffer;
        /// <summary>
        /// Sequence counter and last RTP and UTC times, reset by a new-session frame; the sequence
        /// number is also reset on Stop.
        /// </summary>
        private int sequenceNumber;
        private uint previousRtpTime;
        private DateTime previousUtcTime;
        private DateTime previousUtcReceiveTime;
        /// <summary>
        /// Fixed bits-per-sample value reported in every AudioHeader.
        /// </summary>
        private int testBitsPerSample = 16;

        public LiveAudioStreamSession(Guid sessionId, AudioRTPMediaFrameBuffer rtpMediaFrameBuffer) : base(sessionId)
        {
            this.rtpMediaFrameBuffer = rtpMediaFrameBuffer;
            // The feed is switched on for the life of this session and switched off again in
            // Close.
            this.rtpMediaFrameBuffer.FeedEnabled = true;
        }

        public override void Close()
        {
            base.Close();
            rtpMediaFrameBuffer.FeedEnabled = false;
        }

        protected override bool GetLiveFrameInternal(TimeSpan timeout, out BaseDataHeader header, out byte[] audioData)
        {
            return this.GenerateLiveImage(out header, out audioData, timeout);
        }

        private bool GenerateLiveImage(out BaseDataHeader header, out byte[] audioData, TimeSpan timeout)
        {
            // Blocks up to the timeout for one entry; null means nothing arrived in time.
            RTPFrameData rtpData = rtpMediaFrameBuffer.GetRTPData((int)timeout.TotalMilliseconds);

            if (rtpData != null)
            {
                if (rtpData.Type == RTPFrameDataType.RTPFrame)
                {
                    // An out-of-order RTP time is only logged; the frame is still delivered.
                    if (rtpData.Time <= previousRtpTime)
                    {
                        DriverLog.Debug($"Audio stream rtp time wrong order " +
                                    $"{rtpData.Time} prev {previousRtpTime} " +
                                    $"targetId: {rtpMediaFrameBuffer.TargetId}");
                    }

                    var utcTime = rtpData.UtcTime;
                    // A frame time more than five minutes from the PC clock triggers a correction:
                    // diff is added, so the frame takes the current PC time, and the same offset
                    // goes to the buffer. For example, a frame 10 minutes behind gives a diff of
                    // +10 min and a timestamp of now.
                    if (utcTime > DateTime.UtcNow.AddMinutes(5) || utcTime < DateTime.UtcNow.AddMinutes(-5))
                    {
                        var diff = DateTime.UtcNow.Subtract(utcTime);
                        DriverLog.Error($"Audio time diff to large {diff} " +
                            $"use local PC time " +
                            $"targetId: {rtpMediaFrameBuffer.TargetId}. ");
                        utcTime = utcTime + diff;
                        rtpMediaFrameBuffer.AddRTCPOffset(diff);
                    }

                    // A new session resets the counters, so its first frame keeps its own time,
                    // skips the 1 ms rule and gets sequence number 0.
                    if (rtpData.NewSession)
                    {
                        DriverLog.Debug($"New AUDIO Session targetId: {rtpMediaFrameBuffer.TargetId}");
                        previousUtcTime = DateTime.MinValue;
                        previousUtcReceiveTime = DateTime.MinValue;
                        previousRtpTime = 0;
                        this.sequenceNumber = 0;
                    }
                    else
                    {
                        //Videostream uses UTC interpolated from RTP clock (90kHz 1/90  each value step)
                        //Audio stream can have a different clock 48kHz (48000 values for 1 second) or other
                        //1/48000 (next value) is to small for .net date time so when the audio time is compared to the video time.
                        //It might result in large gaps on multiple track audio.
                        if ((utcTime - previousUtcTime).TotalMilliseconds < 1)
                        {
                            // A frame less than 1 ms after the previous one, or earlier than it,
                            // is moved to previous + 1 ms. For example, previous at .000 and new
                            // at .0004 gives .001.
                            utcTime = previousUtcTime.AddMilliseconds(1);
                        }
                    }

                    // The payload gets the header in front, so 400 payload bytes become 407.
                    audioData = AddAdtsHeader(rtpData);

                    // Detailed frame data is logged only for the first frame of each new session.
                    if (rtpData.NewSession)
                    {
                        LogFrameData(rtpData, utcTime, audioData, sequenceNumber);
                    }

                    var audioHeader = new AudioHeader();
                    audioHeader.CodecType = 18; //AAC
                    audioHeader.SequenceNumber = sequenceNumber++;
                    audioHeader.Length = (ulong)audioData.Length;
                    audioHeader.CodecSubtype = 0;
                    audioHeader.Timestamp = utcTime;
                    audioHeader.ChannelCount = rtpData.ChannelCount;
                    audioHeader.BitsPerSample = testBitsPerSample;
                    // Frequency here and the ADTS sample-rate index both come from the RTP clock
                    // rate.
                    audioHeader.Frequency = rtpData.ClockRate;
                    audioHeader.SampleCount = audioData.Length;
                    header = audioHeader;
                    // Saved after the header is built, so the next frame's ordering and 1 ms
                    // checks compare against this one.
                    previousUtcTime = utcTime;
                    previousRtpTime = rtpData.Time;
                    return true;
                }
                else if (rtpData.Type == RTPFrameDataType.Stop)
                {
                    DriverLog.Debug($"AUDIO RTPFrameDataType.Stop targetId: {rtpMediaFrameBuffer.TargetId}");
                    this.sequenceNumber = 0;
                    return this.NoData(out header, out audioData);
                }
                else
                {
                    return this.NoData(out header, out audioData);
                }
            }
            else
            {
                return this.NoData(out header, out audioData);
            }
        }
        private void LogFrameData(RTPFrameData rtpData, DateTime utcTime, byte[] data, int sequence)
        {
            DriverLog.Debug($"targetId: {rtpMediaFrameBuffer.TargetId} " +
                            $"Audio frame " +
                            $"Size nr {data.Length} " +
                            $"Seq nr {sequence} " +
                            $"Used time {utcTime.ToString("MM/dd/yyyy hh:mm:ss.fff tt")} " +
                            $"Time diff {utcTime.Subtract(previousUtcTime).TotalMilliseconds} " +
                            $"Time diff Real {DateTime.UtcNow.Subtract(utcTime).TotalMilliseconds} " +
                            $"Rtp Time {rtpData.Time} " +
                            $"RtpDiff { rtpData.Time - previousRtpTime}");
        }

        private byte[] AddAdtsHeader(RTPFrameData rtpFrameData)
        {
            byte[] aacAdtsHeader = this.CreateAudioAdtsHeader(rtpFrameData.PayloadData.Length, rtpFrameData.ClockRate, rtpFrameData.ChannelCount);
            byte[] data = new byte[aacAdtsHeader.Length + rtpFrameData.PayloadData.Length];
            Buffer.BlockCopy(aacAdtsHeader, 0, data, 0, aacAdtsHeader.Length);
            Buffer.BlockCopy(rtpFrameData.PayloadData, 0, data, aacAdtsHeader.Length, rtpFrameData.PayloadData.Length);
            return data;
        }

        /// <summary>
        /// Builds a 7-byte ADTS header without CRC, following the MPEG-4 ADTS layout. Its 13-bit
        /// frame-length field counts the header plus the payload.
        /// </summary>
        private byte[] CreateAudioAdtsHeader(int length, int sampleRate, int audioChannels)
        {
            byte[] aacAdtsHeader = new byte[7];
            int newFrameSize = length + aacAdtsHeader.Length;

            // Bytes 0 and 1 are fixed at 0xFF and 0xF1: the 12-bit sync word, then MPEG-4, layer 0
            // and protection absent.
            const string lf = "11110001";

            // ff 
            aacAdtsHeader[0] = (byte)Convert.ToUInt16("11111111", 2);
            // lf 
            aacAdtsHeader[1] = (byte)Convert.ToUInt16(lf, 2);

            // Byte 2 holds the profile in bits 7–6 and the sample-rate index in bits 5–2. The byte
            // cast keeps only the low eight bits, so the profile bits come from the 0x40 mask. For
            // example, 48000 Hz (index 3) gives 0x4C.
            int profile = (0x00 << 11) | 0x500;
            byte profileAndsampleRateIndex = (byte)(profile | (((byte)GetSampleRateIndex(sampleRate)) << 2));
            const string privateStreamCharacteristics = "01000000";
            aacAdtsHeader[2] = (byte)(profileAndsampleRateIndex | (byte)Convert.ToUInt16(privateStreamCharacteristics, 2));

            // channelCount 3bit + frame len
            int channelAndFrameLen = audioChannels << 6;
            // Byte 3 takes the channel count in its top two bits (stereo: 2 << 6 = 0x80) and
            // frame-length bits 12–11 in its lowest two bits.
            byte c = (byte)((newFrameSize & 0x1800) >> 11);
            aacAdtsHeader[3] = (byte)(channelAndFrameLen | c);

            // The remaining frame-length bits go as follows: bits 10–3 fill byte 4 and bits 2–0
            // the top of byte 5. For example, 407 (0x197) gives byte 3 low bits 0, byte 4 0x32 and
            // byte 5 0xE0.
            byte frameLengthMiddleBits = (byte)((newFrameSize & 0x7f8) >> 3);
            aacAdtsHeader[4] = frameLengthMiddleBits;

            byte frameLengthLowBits = (byte)((newFrameSize & 0x07) << 5);
            aacAdtsHeader[5] = (byte)(Convert.ToUInt16("00000000", 2) | frameLengthLowBits);
            aacAdtsHeader[6] = (byte)Convert.ToUInt16("10000000", 2);

            return aacAdtsHeader;
        }

        /// <summary>
        /// Returns the rate's position in the MPEG-4 sampling-frequency table, so 44100 gives 4. A
        /// rate not in the list falls back to 0, the 96000 entry.
        /// </summary>
        private int GetSampleRateIndex(int sampleRate)
        {
            List<int> sampleRateList = new List<int> { 96000, 88200, 64000, 48000, 44100, 32000, 24000, 22050, 16000, 12000, 11025, 8000 };
            foreach (var sample in sampleRateList)
            {
                if (sampleRate == sample)
                {
                    return sampleRateList.IndexOf(sample);
                }
            }
            return 0;
        }
    }
}
