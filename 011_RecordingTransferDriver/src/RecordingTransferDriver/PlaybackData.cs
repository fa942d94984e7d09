using System;
using System.Collections.Generic;
using RecordingTransferDriver.Mediaparser;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Recording;

namespace RecordingTransferDriver
{
    /// <summary>
    /// The state of one playback the host created: the device (and so the media type) it plays,
    /// the clip it moved to, where it is in it and what it read so far.
    /// </summary>
    public class PlaybackData
    {
        public PlaybackData(string deviceId)
        {
            DeviceId = deviceId;
            if (deviceId == Constants.VideoPlayback.ToString())
            {
                MediaType = MediaTypeFlag.Video;
            }
            else if (deviceId == Constants.AudioPlayback.ToString())
            {
                MediaType = MediaTypeFlag.Audio;
            }
            else if (deviceId == Constants.MetadataPlayback.ToString())
            {
                MediaType = MediaTypeFlag.Metadata;
            }
        }

        public string DeviceId { get; }

        public MediaTypeFlag MediaType { get; }

        /// <summary>Held while a ReadData runs; a second read meanwhile is a congestion.</summary>
        public object ReadDataLock { get; } = new object();

        public MediaParser MediaParser { get; set; }

        public MediaClip CurrentMediaClip { get; set; }

        public List<MetadataTransferData> MetadataList { get; set; }

        /// <summary>The time the host moved to; the first read skips to it.</summary>
        public DateTime RequestedStartTime { get; set; }

        public DateTime CurrentPosition { get; set; }

        public DateTime NextTimestamp { get; set; }

        /// <summary>The position of the previous read.</summary>
        public DateTime SyncTime { get; set; }

        public bool EndTransfer { get; set; }

        public int AudioSequenceNumber { get; set; }

        public int MetadataSequenceNumber { get; set; }

        public override string ToString()
        {
            return $" [{MediaType} position {CurrentPosition:yyyy-MM-dd HH:mm:ss.fff} clip {CurrentMediaClip?.FileLocation}]";
        }
    }
}
