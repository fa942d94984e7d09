/*
 * Stored form of a recording: its id, info, media clips and corrupt flag. The start, end, size and
 * duration are derived from the clips and are not serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.Recording
{
    [DataContract]
    public class RecordingData
    {
        public RecordingData(RecordingId recordingId, RecordingInfo recordingInfo, IList<MediaClip> mediaClipList, bool isCorrupt)
        {
            Id = recordingId;
            RecordingInfo = recordingInfo;
            // ToList copies the list, so later changes to the caller's list don't reach this
            // object; a null list throws.
            MediaClipList = mediaClipList.ToList();
            IsCorrupt = isCorrupt;
        }

        [DataMember]
        public RecordingId Id { get; private set; }

        [DataMember]
        public RecordingInfo RecordingInfo { get; private set; }

        [DataMember]
        public List<MediaClip> MediaClipList { get; private set; }

        [DataMember]
        public bool IsCorrupt { get; private set; }

        /// <summary>
        /// Earliest clip start; with no clips, DateTime's default.
        /// </summary>
        [IgnoreDataMember]
        public DateTime StartTimeUtc => MediaClipList.Count > 0 ? MediaClipList.Min(m => m.StartTimeUtc) : new DateTime();

        /// <summary>
        /// Latest end among all clips rather than the last clip's end, so the clips may be in any
        /// order.
        /// </summary>
        [IgnoreDataMember]
        public DateTime EndTimeUtc => MediaClipList.Count > 0 ? MediaClipList.Max(m => m.EndTimeUtc) : new DateTime();

        [IgnoreDataMember]
        public double SizeMB => MediaClipList.Count > 0 ? MediaClipList.Sum(m => m.SizeMB) : 0;

        /// <summary>
        /// With no clips both ends are the default, so the duration is zero. Example: clips
        /// 10:00–10:05 and 10:03–10:10 give 10 minutes, counting any gaps and overlaps.
        /// </summary>
        [IgnoreDataMember]
        public TimeSpan Duration => EndTimeUtc - StartTimeUtc;

        /// <summary>
        /// Returns the first clip in list order that has every bit of mediaType and whose half-open
        /// range [start, end) contains time, or null if none does. Passing None matches any clip,
        /// because HasFlag(None) is true.
        /// </summary>
        public MediaClip GetMediaClip(MediaTypeFlag mediaType, DateTime time)
        {
            return MediaClipList.Where(x => x.MediaTypes.HasFlag(mediaType) && time >= x.StartTimeUtc && time < x.EndTimeUtc).FirstOrDefault();
        }
    }
}
