/*
 * Emits stored metadata strings as one UTF-8 playback frame per call, using
 * PlaybackData.MetadataSequenceNumber as a cursor into MetadataList. The first entry is stamped at
 * CurrentPosition plus its millisecond offset, and each response's next timestamp is the clip
 * start plus the following entry's offset.
 */
using System;
using System.Text;
using Telvonex.BodyWornCamera.Util;
using RecordingTransferDriver.Mediaparser;
using RecordingTransferDriver.Util;
using VideoOS.Platform.DriverFramework.Data;

namespace RecordingTransferDriver.MediaHandler
{
    public class MetadataFrameParser : MediaFrameParser
    {
        public override PlaybackReadResponse GetPlaybackReadResponse(DateTime prevSyncTime, PlaybackData playbackData, out DateTime nextTimestamp)
        {
            // A cursor past the list ends the stream; an empty list ends it on the first call.
            if (playbackData.MetadataSequenceNumber >= playbackData.MetadataList.Count)
            {
                // no more, will return end of stream id empty
                DriverLog.Debug($"No more metadata return");
                nextTimestamp = playbackData.CurrentPosition;
                return null;
            }

            nextTimestamp = playbackData.CurrentPosition;
            var header = new MetadataHeader();
            if (playbackData.MetadataSequenceNumber == 0)
            {
                nextTimestamp = nextTimestamp.AddMilliseconds(playbackData.MetadataList[0].OffsetMS);
            }
            header.Timestamp = nextTimestamp;

            // Post-increment: the header keeps this entry's index while the cursor moves on for
            // the next call.
            header.SequenceNumber = playbackData.MetadataSequenceNumber++;
            byte[] metadata = Encoding.UTF8.GetBytes(playbackData.MetadataList[header.SequenceNumber].Metadata);
            var frame = new PlaybackFrame { Data = metadata, Header = header, AnyMotion = true };
            nextTimestamp = GetNextTimestamp(playbackData, header.SequenceNumber, nextTimestamp);
            return CreatePlaybackReadResponse(playbackData, nextTimestamp, prevSyncTime, new[] { frame });
        }

        /// <summary>
        /// Example: clip start 12:00:00 and a next offset of 500 give 12:00:00.500; the last entry
        /// returns its own timestamp.
        /// </summary>
        private DateTime GetNextTimestamp(PlaybackData playbackData, int sequenceNumber, DateTime currentPosition)
        {
            if (sequenceNumber + 1 >= playbackData.MetadataList.Count) // Last
            {
                return currentPosition;
            }
            return playbackData.CurrentMediaClip.StartTimeUtc.AddMilliseconds(playbackData.MetadataList[sequenceNumber + 1].OffsetMS);
        }
    }
}
