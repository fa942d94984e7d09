/*
 * Event payloads for metadata reading. MetadataEventArgs carries one raw packet with its VMS-side
 * timestamp, device and caller cookie, and MetadataProgressEventArgs carries a single progress
 * value.
 */
using System;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public class MetadataEventArgs : EventArgs
    {
        /// <summary>
        /// All properties are get-only, so handlers cannot reassign what later handlers see.
        /// </summary>
        public MetadataEventArgs(DateTime vmsUtcTime, Item device, string data, object cookie)
        {
            VmsUtcTime = vmsUtcTime;
            Device = device;
            Data = data;
            Cookie = cookie;
        }

        public DateTime VmsUtcTime { get; }
        public Item Device { get; }
        public string Data { get; }
        public object Cookie { get; }
    }

    public class MetadataProgressEventArgs : EventArgs
    {
        public MetadataProgressEventArgs(double progress)
        {
            Progress = progress;
        }

        public double Progress { get; }
    }
}
