using System;

namespace RecordingTransferDriver.Mediaparser
{
    /// <summary>
    /// One sample of a recording's file (times in 100 ns from the file's start), or the end of the
    /// stream, or a read error (see <see cref="MediaType"/>).
    /// </summary>
    public class MediaData
    {
        public MediaTypeDef.MediaType MediaType { get; set; }

        public byte[] SampleArray { get; set; }

        public ulong StartTime { get; set; }

        public ulong StopTime { get; set; }

        public TimeSpan Duration => TimeSpan.FromTicks((long)(StopTime - StartTime));

        /// <summary>The first sample the parser returns.</summary>
        public bool FirstSample { get; set; }

        public bool IsSyncFrame { get; set; }

        /// <summary>The next sample starts a new GOP, or there is none.</summary>
        public bool IsLastFrameOfGop { get; set; }

        public MediaTypeAudioData MediaTypeAudioData { get; set; }
    }
}
