/*
 * Reads one track of a Matroska file through NEbml's EbmlReader. The constructor checks the EBML
 * header, enters the Segment, reads Info and Tracks up to the first Cluster, and then wraps a lazy
 * iterator over the clusters. GetSample reads one frame ahead, so it can derive a missing duration
 * and the end-of-GOP flag from the next frame. The single reader's position is shared state:
 * ReadFrames relies on ReadHeaders having stopped on the first cluster element. The file stays
 * open until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NEbml.Core;
using RecordingTransferDriver.Util;

namespace RecordingTransferDriver.Mediaparser
{
    /// <summary>
    /// Reads a recording's Matroska file one sample at a time: the H.264 video track (as Annex B,
    /// SPS/PPS before each sync frame) or the AAC audio track (each frame with an ADTS header).
    /// Sample times are 100 ns from the file's start.
    /// </summary>
    public class MediaParser : IDisposable
    {
        /// <summary>
        /// Element ids in their encoded form, marker bits included, because they are compared with
        /// ElementId.EncodedValue.
        /// </summary>
        private const ulong EbmlHeaderId = 0x1A45DFA3;
        private const ulong SegmentId = 0x18538067;
        private const ulong InfoId = 0x1549A966;
        private const ulong TimecodeScaleId = 0x2AD7B1;
        private const ulong TracksId = 0x1654AE6B;
        private const ulong TrackEntryId = 0xAE;
        private const ulong TrackNumberId = 0xD7;
        private const ulong TrackTypeId = 0x83;
        private const ulong CodecIdId = 0x86;
        private const ulong CodecPrivateId = 0x63A2;
        private const ulong DefaultDurationId = 0x23E383;
        private const ulong AudioId = 0xE1;
        private const ulong SamplingFrequencyId = 0xB5;
        private const ulong ChannelsId = 0x9F;
        private const ulong BitDepthId = 0x6264;
        private const ulong ClusterId = 0x1F43B675;
        private const ulong TimecodeId = 0xE7;
        private const ulong SimpleBlockId = 0xA3;
        private const ulong BlockGroupId = 0xA0;
        private const ulong BlockId = 0xA1;
        private const ulong ReferenceBlockId = 0xFB;
        private const ulong BlockDurationId = 0x9B;
        /// <summary>
        /// Matroska TrackType values; ReadTrackEntry keeps only the type that matches isVideo.
        /// </summary>
        private const int VideoTrackType = 1;
        private const int AudioTrackType = 2;
        /// <summary>
        /// Samples per AAC frame, used when blocks give no duration. At 48000 Hz a frame is 1024 ×
        /// 1e9 / 48000 ≈ 21,333,333 ns, or 213,333 in 100 ns units.
        /// </summary>
        private const int AacFrameSamples = 1024;

        /// <summary>
        /// The position in this table is the 4-bit frequency index of the ADTS header; for example,
        /// 44100 is index 4.
        /// </summary>
        private static readonly int[] SampleRates = { 96000, 88200, 64000, 48000, 44100, 32000, 24000, 22050, 16000, 12000, 11025, 8000 };

        private readonly bool isVideo;
        private readonly FileStream stream;
        private readonly EbmlReader reader;
        private readonly IEnumerator<Frame> frames;
        /// <summary>
        /// Nanoseconds per timecode tick. This default applies when Info has no TimecodeScale, so
        /// cluster and block timecodes then count milliseconds.
        /// </summary>
        private ulong timecodeScale = 1000000;
        /// <summary>
        /// Stays 0 while no track of the wanted type has been taken; the constructor throws on 0.
        /// </summary>
        private ulong trackNumber;
        private string codecId;
        private byte[] codecPrivate;
        private ulong defaultDurationNs;
        private double samplingFrequency;
        private int channels = 1;
        private int bitDepth;
        private byte[] parameterSets;
        /// <summary>
        /// Bytes of the big-endian length in front of each NAL unit; replaced from the AVC
        /// configuration record.
        /// </summary>
        private int nalLengthSize = 4;
        private int aacProfile = 1;
        private int sampleRateIndex;
        private MediaTypeAudioData audioData;
        /// <summary>
        /// The frame read ahead of the one GetSample returns; null once the track is exhausted.
        /// </summary>
        private Frame pending;
        private bool firstSample = true;
        /// <summary>
        /// Duration of the previous sample, the last fallback for a frame whose length cannot be
        /// derived.
        /// </summary>
        private long lastDuration;

        /// <summary>
        /// If any step throws, Dispose closes whatever was opened so far and the exception is
        /// rethrown; the null checks in Dispose allow this partial state.
        /// </summary>
        public MediaParser(string filePath, bool isVideo)
        {
            this.isVideo = isVideo;
            stream = File.OpenRead(filePath);
            try
            {
                reader = new EbmlReader(stream);
                // The first top-level element must be the EBML header, or the file is refused.
                if (!reader.ReadNext() || reader.ElementId.EncodedValue != EbmlHeaderId)
                {
                    throw new InvalidDataException("Not a Matroska file: " + filePath);
                }

                // Skips top-level siblings until the Segment; the reader is left on it, not inside
                // it.
                if (!FindElement(SegmentId))
                {
                    throw new InvalidDataException("No segment in " + filePath);
                }

                // Entering the Segment makes ReadHeaders walk the Segment's children.
                reader.EnterContainer();
                ReadHeaders();
                if (trackNumber == 0)
                {
                    throw new InvalidDataException("No " + (isVideo ? "video" : "audio") + " track in " + filePath);
                }

                // An iterator: nothing is read here; the first MoveNext starts at the cluster
                // where ReadHeaders stopped.
                frames = ReadFrames().GetEnumerator();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>The next sample; at the end a sample of type EndOfStream, on a read fault one of type Error.</summary>
        public MediaData GetSample()
        {
            // The duration is taken from, in order: the frame's own, the gap to the next frame's
            // start, the track default, and then the previous sample's duration. For example,
            // frames at 0 and 400,000 with no durations give the first one 400,000 (40 ms).
            try
            {
                var current = pending ?? NextFrame();
                if (current == null)
                {
                    return new MediaData { MediaType = MediaTypeDef.MediaType.EndOfStream };
                }

                // Reading ahead before building the sample is what lets IsLastFrameOfGop see
                // whether the next frame is a key frame.
                pending = NextFrame();
                long duration = current.Duration;
                if (duration <= 0 && pending != null)
                {
                    duration = pending.Start - current.Start;
                }

                if (duration <= 0)
                {
                    // defaultDurationNs is in nanoseconds, so dividing by 100 gives 100 ns units:
                    // 40,000,000 ns becomes 400,000.
                    duration = defaultDurationNs > 0 ? (long)(defaultDurationNs / 100) : lastDuration;
                }

                lastDuration = duration;
                // Every audio sample counts as a sync frame. audioData is the one instance built
                // in ReadAudioConfiguration, shared by all samples.
                var sample = new MediaData
                {
                    MediaType = MediaTypeDef.MediaType.MediaData,
                    SampleArray = isVideo ? ToAnnexB(current.Data, current.Key) : ToAdts(current.Data),
                    StartTime = (ulong)current.Start,
                    StopTime = (ulong)(current.Start + duration),
                    FirstSample = firstSample,
                    IsSyncFrame = isVideo ? current.Key : true,
                    IsLastFrameOfGop = pending == null || pending.Key,
                    MediaTypeAudioData = audioData
                };
                firstSample = false;
                return sample;
            }
            catch (Exception exception)
            {
                DriverLog.Error("MediaParser read error: ", exception);
                return new MediaData { MediaType = MediaTypeDef.MediaType.Error };
            }
        }

        /// <summary>
        /// The iterator is disposed before the reader and stream it reads from.
        /// </summary>
        public void Dispose()
        {
            frames?.Dispose();
            reader?.Dispose();
            stream?.Dispose();
        }

        /// <summary>
        /// Reads only siblings at the current level, without descending. It returns true with the
        /// reader standing on the match, or false when the level ends.
        /// </summary>
        private bool FindElement(ulong id)
        {
            while (reader.ReadNext())
            {
                if (reader.ElementId.EncodedValue == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Reads the segment's Info and Tracks; stops on the first cluster.</summary>
        private void ReadHeaders()
        {
            while (reader.ReadNext())
            {
                var id = reader.ElementId.EncodedValue;
                // TimecodeScale in Info replaces the default; all later start times are scaled by
                // it.
                if (id == InfoId)
                {
                    reader.EnterContainer();
                    while (reader.ReadNext())
                    {
                        if (reader.ElementId.EncodedValue == TimecodeScaleId)
                        {
                            timecodeScale = reader.ReadUInt();
                        }
                    }

                    reader.LeaveContainer();
                }
                else if (id == TracksId)
                {
                    reader.EnterContainer();
                    while (reader.ReadNext())
                    {
                        // Once a track of the wanted type is taken, later entries are skipped.
                        // Entries of the other type leave trackNumber at 0, so the next entry is
                        // still tried.
                        if (reader.ElementId.EncodedValue == TrackEntryId && trackNumber == 0)
                        {
                            ReadTrackEntry();
                        }
                    }

                    reader.LeaveContainer();
                }
                else if (id == ClusterId)
                {
                    // Returns without entering the cluster; ReadFrames begins with the reader on
                    // this element.
                    return;
                }
            }
        }

        /// <summary>
        /// Children are read into locals first and copied to the fields only when the track type
        /// matches, so a skipped track changes nothing. Without an Audio element, the defaults are
        /// 8000 Hz and one channel.
        /// </summary>
        private void ReadTrackEntry()
        {
            ulong number = 0;
            ulong type = 0;
            string codec = string.Empty;
            byte[] privateData = null;
            ulong defaultDuration = 0;
            double frequency = 8000;
            int channelCount = 1;
            int depth = 0;
            reader.EnterContainer();
            while (reader.ReadNext())
            {
                var id = reader.ElementId.EncodedValue;
                if (id == TrackNumberId) number = reader.ReadUInt();
                else if (id == TrackTypeId) type = reader.ReadUInt();
                else if (id == CodecIdId) codec = reader.ReadAscii();
                else if (id == CodecPrivateId) privateData = ReadBinary();
                else if (id == DefaultDurationId) defaultDuration = reader.ReadUInt();
                else if (id == AudioId)
                {
                    reader.EnterContainer();
                    while (reader.ReadNext())
                    {
                        var audioId = reader.ElementId.EncodedValue;
                        if (audioId == SamplingFrequencyId) frequency = reader.ReadFloat();
                        else if (audioId == ChannelsId) channelCount = (int)reader.ReadUInt();
                        else if (audioId == BitDepthId) depth = (int)reader.ReadUInt();
                    }

                    reader.LeaveContainer();
                }
            }

            reader.LeaveContainer();
            if (type != (ulong)(isVideo ? VideoTrackType : AudioTrackType))
            {
                return;
            }

            trackNumber = number;
            codecId = codec;
            codecPrivate = privateData;
            defaultDurationNs = defaultDuration;
            samplingFrequency = frequency;
            channels = channelCount;
            bitDepth = depth;
            // Runs after the fields are set, since both configuration readers use codecId and
            // codecPrivate.
            if (isVideo)
            {
                ReadAvcConfiguration();
            }
            else
            {
                ReadAudioConfiguration();
            }
        }

        /// <summary>The SPS/PPS and the NAL length size from the AVCDecoderConfigurationRecord.</summary>
        private void ReadAvcConfiguration()
        {
            // Needs an AVC codec id and at least the 7 bytes up to the first count; otherwise
            // parameterSets stays null and ToAnnexB passes frames through unchanged.
            if (!codecId.StartsWith("V_MPEG4/ISO/AVC", StringComparison.Ordinal) || codecPrivate == null || codecPrivate.Length < 7)
            {
                return;
            }

            // The low two bits of byte 4 hold the length size minus one: 0xFF gives 4, 0xFD gives
            // 2.
            nalLengthSize = (codecPrivate[4] & 0x03) + 1;
            var sets = new MemoryStream();
            int pos = 5;
            // List 0 holds the SPS (count in the low 5 bits of its byte), list 1 the PPS (full
            // byte). Each set is a 2-byte big-endian length and then the set, written out behind a
            // start code.
            for (int list = 0; list < 2 && pos < codecPrivate.Length; list++)
            {
                int count = list == 0 ? codecPrivate[pos] & 0x1F : codecPrivate[pos];
                pos++;
                for (int i = 0; i < count && pos + 2 <= codecPrivate.Length; i++)
                {
                    int length = (codecPrivate[pos] << 8) | codecPrivate[pos + 1];
                    pos += 2;
                    sets.Write(StartCode, 0, StartCode.Length);
                    // The copy is clipped to the bytes present, but pos still advances by the full
                    // length, so a truncated record ends the loops.
                    sets.Write(codecPrivate, pos, Math.Min(length, codecPrivate.Length - pos));
                    pos += length;
                }
            }

            parameterSets = sets.ToArray();
        }

        private static readonly byte[] StartCode = { 0, 0, 0, 1 };

        /// <summary>The audio format: from the AudioSpecificConfig of an AAC track, else from the track's Audio element.</summary>
        private void ReadAudioConfiguration()
        {
            // The base comes from the track's Audio element, with 16 bits per sample when no depth
            // is given. It is replaced by the parsed codec data only when that data reports a
            // positive rate.
            audioData = new MediaTypeAudioData
            {
                Channels = (short)channels,
                SamplesPerSec = (int)samplingFrequency,
                BitsPerSample = (short)(bitDepth > 0 ? bitDepth : 16)
            };

            if (codecPrivate != null && codecPrivate.Length >= 16)
            {
                var parsed = new MediaTypeAudioParser().ParseMediaTypes(codecPrivate);
                if (parsed.SamplesPerSec > 0)
                {
                    audioData = parsed;
                }
            }

            // A rate missing from the table falls back to index 0.
            sampleRateIndex = Array.IndexOf(SampleRates, audioData.SamplesPerSec);
            if (sampleRateIndex < 0)
            {
                sampleRateIndex = 0;
            }

            // The first two bytes of an AudioSpecificConfig hold a 5-bit object type, a 4-bit
            // frequency index and a 4-bit channel configuration. For 0x12 0x10 the profile is 2 −
            // 1 = 1, the index is (2 << 1) | 0 = 4 (44100) and the channels are 2.
            if (IsAac && codecPrivate != null && codecPrivate.Length >= 2)
            {
                aacProfile = (codecPrivate[0] >> 3) - 1;
                sampleRateIndex = ((codecPrivate[0] & 0x07) << 1) | (codecPrivate[1] >> 7);
                audioData.Channels = (short)((codecPrivate[1] >> 3) & 0x0F);
                // An index beyond the table (12–15) keeps the rate found earlier.
                if (sampleRateIndex < SampleRates.Length)
                {
                    audioData.SamplesPerSec = SampleRates[sampleRateIndex];
                }
            }

            if (IsAac)
            {
                audioData.FormatTag = 0x1600; // AAC with ADTS headers
            }

            audioData.SampleRateIndex = sampleRateIndex;
        }

        private bool IsAac => codecId != null && codecId.StartsWith("A_AAC", StringComparison.Ordinal);

        /// <summary>
        /// Null marks the end of the track.
        /// </summary>
        private Frame NextFrame()
        {
            return frames.MoveNext() ? frames.Current : null;
        }

        /// <summary>The track's frames in file order; the reader stands on the first cluster when this starts.</summary>
        private IEnumerable<Frame> ReadFrames()
        {
            // A do-while because the reader already stands on the first cluster. Top-level
            // elements other than clusters are stepped over.
            do
            {
                if (reader.ElementId.EncodedValue != ClusterId)
                {
                    continue;
                }

                // Reset for each cluster; block times are relative to it.
                ulong clusterTimecode = 0;
                reader.EnterContainer();
                while (reader.ReadNext())
                {
                    var id = reader.ElementId.EncodedValue;
                    if (id == TimecodeId)
                    {
                        clusterTimecode = reader.ReadUInt();
                    }
                    else if (id == SimpleBlockId)
                    {
                        foreach (var frame in ReadBlock(ReadBinary(), clusterTimecode, true, 0, false))
                        {
                            yield return frame;
                        }
                    }
                    else if (id == BlockGroupId)
                    {
                        // A group without a ReferenceBlock is a key frame; a BlockDuration in
                        // ticks is passed on.
                        byte[] block = null;
                        bool referenced = false;
                        ulong blockDuration = 0;
                        reader.EnterContainer();
                        while (reader.ReadNext())
                        {
                            var groupId = reader.ElementId.EncodedValue;
                            if (groupId == BlockId) block = ReadBinary();
                            else if (groupId == ReferenceBlockId) referenced = true;
                            else if (groupId == BlockDurationId) blockDuration = reader.ReadUInt();
                        }

                        reader.LeaveContainer();
                        if (block != null)
                        {
                            foreach (var frame in ReadBlock(block, clusterTimecode, false, blockDuration, !referenced))
                            {
                                yield return frame;
                            }
                        }
                    }
                }

                // Leaving the cluster lets the next ReadNext move to its sibling.
                reader.LeaveContainer();
            }
            while (reader.ReadNext());
        }

        /// <summary>The frames of one (Simple)Block of the wanted track, laced or not.</summary>
        private IEnumerable<Frame> ReadBlock(byte[] block, ulong clusterTimecode, bool simpleBlock, ulong blockDuration, bool groupKey)
        {
            // The block starts with the track number as a vint; blocks of other tracks yield
            // nothing.
            int pos = 0;
            ulong number = ReadVint(block, ref pos, out _);
            if (number != trackNumber)
            {
                yield break;
            }

            // A signed 16-bit offset from the cluster timecode.
            short relative = (short)((block[pos] << 8) | block[pos + 1]);
            pos += 2;
            byte flags = block[pos++];
            bool key = simpleBlock ? (flags & 0x80) != 0 : groupKey;
            // Converted to 100 ns units. With cluster 1000, offset 40 and scale 1,000,000: 1040 ×
            // 1,000,000 / 100 = 10,400,000, i.e. 1.04 s.
            long start = ((long)clusterTimecode + relative) * (long)timecodeScale / 100;

            var sizes = new List<int>();
            // Bits 1–2 of the flags give the lacing: 0 none, 1 Xiph, 2 fixed-size, 3 EBML.
            int lacing = (flags >> 1) & 0x03;
            if (lacing == 0)
            {
                sizes.Add(block.Length - pos);
            }
            else
            {
                // The stored count is the number of frames minus one.
                int count = block[pos++] + 1;
                if (lacing == 1)
                {
                    // Xiph: each size is a run of bytes summed while the byte is 0xFF, so 0xFF
                    // 0x2D gives 300. The last size is not coded.
                    for (int i = 0; i < count - 1; i++)
                    {
                        int size = 0;
                        byte value;
                        do
                        {
                            value = block[pos++];
                            size += value;
                        }
                        while (value == 0xFF);
                        sizes.Add(size);
                    }
                }
                else if (lacing == 3)
                {
                    // EBML: the first size is a plain vint, and each later one is a signed
                    // difference from the previous one, biased by 2^(7n−1) − 1. A one-byte 0xBF
                    // reads 63, and 63 − 63 = 0 gives the same size again.
                    long size = (long)ReadVint(block, ref pos, out _);
                    sizes.Add((int)size);
                    for (int i = 1; i < count - 1; i++)
                    {
                        long raw = (long)ReadVint(block, ref pos, out int length);
                        size += raw - ((1L << (7 * length - 1)) - 1);
                        sizes.Add((int)size);
                    }
                }

                if (lacing == 2)
                {
                    for (int i = 0; i < count; i++)
                    {
                        sizes.Add((block.Length - pos) / count);
                    }
                }
                else
                {
                    // The last frame takes the bytes the coded sizes leave over.
                    int used = 0;
                    sizes.ForEach(s => used += s);
                    sizes.Add(block.Length - pos - used);
                }
            }

            // A block duration is shared evenly over the laced frames; otherwise the per-frame
            // length of FrameDurationNs is used.
            long frameDuration = blockDuration > 0
                ? (long)(blockDuration * timecodeScale / 100) / sizes.Count
                : (long)(FrameDurationNs / 100);
            for (int i = 0; i < sizes.Count; i++)
            {
                var data = new byte[sizes[i]];
                Buffer.BlockCopy(block, pos, data, 0, data.Length);
                pos += data.Length;
                // Duration 0 marks an unlaced block without BlockDuration, which GetSample
                // resolves from the next frame. Every audio frame is marked as a key frame.
                yield return new Frame
                {
                    Data = data,
                    Start = start + i * frameDuration,
                    Duration = sizes.Count > 1 || blockDuration > 0 ? frameDuration : 0,
                    Key = key || !isVideo
                };
            }
        }

        /// <summary>The length of one frame when the file gives none per block: the track's default, or an AAC frame.</summary>
        private double FrameDurationNs =>
            defaultDurationNs > 0 ? defaultDurationNs
            : !isVideo && audioData != null && audioData.SamplesPerSec > 0 ? AacFrameSamples * 1e9 / audioData.SamplesPerSec
            : 0;

        /// <summary>
        /// Loops because a read may return fewer bytes than asked. A read of zero throws, which
        /// GetSample turns into an Error sample.
        /// </summary>
        private byte[] ReadBinary()
        {
            var data = new byte[reader.ElementSize];
            int read = 0;
            while (read < data.Length)
            {
                int n = reader.ReadBinary(data, read, data.Length - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException("Matroska element cut short");
                }

                read += n;
            }

            return data;
        }

        /// <summary>
        /// The length is one plus the number of leading zero bits of the first byte; the marker bit
        /// is masked off. So 0x81 is 1 in one byte, and 0x40 0x02 is 2 in two bytes.
        /// </summary>
        private static ulong ReadVint(byte[] data, ref int pos, out int length)
        {
            byte first = data[pos];
            length = 1;
            while (length <= 8 && (first & (0x80 >> (length - 1))) == 0)
            {
                length++;
            }

            ulong value = (ulong)(first & ((0x80 >> (length - 1)) - 1));
            for (int i = 1; i < length; i++)
            {
                value = (value << 8) | data[pos + i];
            }

            pos += length;
            return value;
        }

        /// <summary>Length-prefixed NAL units to start-code ones; a sync frame gets the SPS/PPS in front.</summary>
        private byte[] ToAnnexB(byte[] data, bool key)
        {
            if (parameterSets == null)
            {
                return data;
            }

            var output = new MemoryStream(data.Length + parameterSets.Length + 16);
            if (key)
            {
                output.Write(parameterSets, 0, parameterSets.Length);
            }

            int pos = 0;
            // Each NAL unit's big-endian length prefix becomes a 4-byte start code, so 00 00 00 05
            // plus five bytes becomes 00 00 00 01 plus the same five bytes. A lone tail shorter
            // than a prefix is dropped, and an oversized length is clipped.
            while (pos + nalLengthSize <= data.Length)
            {
                int length = 0;
                for (int i = 0; i < nalLengthSize; i++)
                {
                    length = (length << 8) | data[pos + i];
                }

                pos += nalLengthSize;
                length = Math.Min(length, data.Length - pos);
                output.Write(StartCode, 0, StartCode.Length);
                output.Write(data, pos, length);
                pos += length;
            }

            return output.ToArray();
        }

        /// <summary>An AAC frame with its 7-byte ADTS header; other audio as it is.</summary>
        private byte[] ToAdts(byte[] data)
        {
            if (!IsAac)
            {
                return data;
            }

            // The ADTS frame length counts the 7 header bytes: a 100-byte frame gives 107.
            int frameLength = data.Length + 7;
            int channelConfig = audioData.Channels;
            var output = new byte[frameLength];
            output[0] = 0xFF;
            // Sync word, MPEG-4, with no CRC, so the header stays 7 bytes.
            output[1] = 0xF1;
            // 2-bit profile, 4-bit frequency index, a zero private bit, then the high bit of the
            // 3-bit channel configuration.
            output[2] = (byte)(((aacProfile & 0x03) << 6) | ((sampleRateIndex & 0x0F) << 2) | ((channelConfig >> 2) & 0x01));
            // The 13-bit frame length is spread over bytes 3 to 5: its top 2 bits, middle 8 bits
            // and low 3 bits.
            output[3] = (byte)(((channelConfig & 0x03) << 6) | ((frameLength >> 11) & 0x03));
            output[4] = (byte)((frameLength >> 3) & 0xFF);
            // The buffer fullness field is all ones, and the final bits say the frame holds one
            // raw data block.
            output[5] = (byte)(((frameLength & 0x07) << 5) | 0x1F);
            output[6] = 0xFC;
            Buffer.BlockCopy(data, 0, output, 7, data.Length);
            return output;
        }

        /// <summary>
        /// Start and Duration are in 100 ns units from the file's start; a Duration of 0 means
        /// unknown.
        /// </summary>
        private class Frame
        {
            public byte[] Data;
            public long Start;
            public long Duration;
            public bool Key;
        }
    }
}
