/*
 * Decodes a binary media-type description into audio format fields. ParseMediaTypes reads a
 * 16-byte major-type GUID. A match with the first static GUID is followed by a version byte and an
 * entry count; any other value is treated as version 0 with one entry. Version 0 yields all-zero
 * format data, and version 1 copies fields from each entry whose subtype matches the audio GUID,
 * so the last such entry wins. Other versions throw.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RecordingTransferDriver.Mediaparser
{
    public class MediaTypeAudioData
    {
        public MediaTypeAudioData()
        {
            FormatTag = 0;
            Channels = 0;
            SamplesPerSec = 0;
            AvgBytesPerSec = 0;
            BlockAlign = 0;
            BitsPerSample = 0;
            SampleRateIndex = 0;
        }

        public short FormatTag { get; set; }

        public short Channels { get; set; }

        public int SamplesPerSec { get; set; }

        public int AvgBytesPerSec { get; set; }

        public short BlockAlign { get; set; }

        public short BitsPerSample { get; set; }

        public int SampleRateIndex { get; set; }
    }

    public class MediaTypeAudioParser
    {
        private static readonly Guid mediaTypeTelvonexCommunications =
            new Guid(0x34f14b, 0x454c, 0x400e,
                new byte[] { 0xa0, 0x75, 0xd8, 0xba, 0x5e, 0x14, 0x92, 0xc8 });

        private static readonly Guid mediaTypeAudio =
            new Guid(0x73647561, 0x00, 0x10,
                new byte[] { 128, 0, 0, 0xaa, 0, 0x38, 0x9b, 0x71 });

        public MediaTypeAudioParser()
        {
        }

        public MediaTypeAudioData ParseMediaTypes(byte[] buffer)
        {
            var mta = new MediaTypeAudioData();

            byte version = 0;

            // A buffer shorter than 16 bytes makes the Guid constructor throw, since ReadBytes
            // then returns fewer bytes.
            var binaryReader = new BinaryReader(new MemoryStream(buffer));
            var majorType = new Guid(binaryReader.ReadBytes(16));

            uint frames;

            if (majorType == mediaTypeTelvonexCommunications)
            {
                version = binaryReader.ReadByte();


                frames = binaryReader.ReadByte();
            }
            else
            {
                version = 0;
                frames = 1;
            }


            for (uint i = 0; i < frames; i++)
            {
                // Version 0 returns the zeroed defaults at once; an entry count of 0 skips the
                // loop with the same result.
                if (version == 0)
                {
                    return mta;
                }
                else
                if (version == 1)
                {
                    // Each version-1 entry holds two GUIDs, three int32 values, a format GUID and
                    // the format buffer size, which must all be read in order to reach the buffer.
                    var subType = new Guid(binaryReader.ReadBytes(16));
                    var formatType = new Guid(binaryReader.ReadBytes(16));

                    int temporalCompression = binaryReader.ReadInt32();
                    int sampleSize = binaryReader.ReadInt32();
                    int fixedSizeSamples = binaryReader.ReadInt32();
                    var formatTypeFormat = new Guid(binaryReader.ReadBytes(16));
                    int formatBufferSize = binaryReader.ReadInt32();
                    if (formatBufferSize > 0)
                    {
                        var formatBuffer = binaryReader.ReadBytes(formatBufferSize);
                        if (subType == mediaTypeAudio)
                        {
                            // Fields are read at byte offsets 0, 2, 4, 8, 12 and 14; a format
                            // buffer under 16 bytes makes BitConverter throw.
                            mta.FormatTag = BitConverter.ToInt16(formatBuffer, 0);
                            mta.Channels = BitConverter.ToInt16(formatBuffer, 2);
                            mta.SamplesPerSec = BitConverter.ToInt32(formatBuffer, 4);
                            mta.AvgBytesPerSec = BitConverter.ToInt32(formatBuffer, 8);
                            mta.BlockAlign = BitConverter.ToInt16(formatBuffer, 12);
                            mta.BitsPerSample = BitConverter.ToInt16(formatBuffer, 14);

                            mta.SamplesPerSec = BitConverter.ToInt32(formatBuffer, 4);
                            mta.SampleRateIndex = GetSampleRateIndex(mta.SamplesPerSec);

                            // A zero width is replaced with 16 before the frame header uses it.
                            if (mta.BitsPerSample == 0)
                            {
                                mta.BitsPerSample = 16; //Valid entry 8, 16
                            }

                            if (formatBuffer.Length >= 18) // More data available
                            {
                                var extraSize = BitConverter.ToInt16(formatBuffer, 16);
                            }
                        }

                        // Skip padding
                        binaryReader.ReadBytes(3);
                    }
                    else
                    {
                        // Without a format buffer the entry ends with four bytes to skip instead
                        // of three.
                        binaryReader.ReadBytes(4);
                    }
                }
                else
                {
                    throw new Exception("Unsupported AMP file version");
                }
            }

            return mta;
        }

        /// <summary>
        /// Returns the rate's position in the table, e.g. 44100 gives 4 and 8000 gives 11; an
        /// unlisted rate gives 0, the same as 96000.
        /// </summary>
        private int GetSampleRateIndex(int sampleRate)
        {
            var sampleRates = new List<int>
            (new[]
                { 96000, 88200, 64000, 48000, 44100, 32000, 24000, 22050, 16000, 12000, 11025, 8000 });
            foreach (var elem in sampleRates)
            {
                if (sampleRate == elem)
                {
                    return sampleRates.IndexOf(elem);
                }
            }

            return 0;
        }
    }
}
