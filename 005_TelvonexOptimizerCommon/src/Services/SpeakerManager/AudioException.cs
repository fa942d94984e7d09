/*
 * Mutable record of an audio failure: caught exception, speaker FQID, minor-severity flag and
 * error type, all settable.
 */
namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    using System;
    using VideoOS.Platform;

    public class AudioException
    {
        public Exception CaughtException { get; set; }

        public FQID SpeakerFqid { get; set; }

        public bool IsMinor { get; set; }

        public ErrorTypes Error { get; set; }
    }
}
