/*
 * Holds a clip's descriptive fields, fixed at construction, and one transfer status per media
 * type, which the store changes through SetStatus. A type the clip does not contain starts as
 * NotAvailable, SetStatus never changes it, and the complete and error checks skip it. Equality
 * and hashing use only the descriptive fields, so a clip stays the same clip as its status
 * changes, and the store can find its stored copy from any instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.Recording
{
    /// <summary>
    /// One media file of a recording: its time span, the media types it holds and, for each of
    /// them, how far its transfer to the VMS has come. Two clips are equal when they describe the
    /// same file and span, whatever their transfer status.
    /// </summary>
    [DataContract]
    public class MediaClip
    {
        public MediaClip(RecordingId recordingId, MediaFileType mediaFileType, MediaTypeFlag mediaTypes, DateTime startTimeUtc, DateTime endTimeUtc, double sizeMB, string fileLocation)
        {
            RecordingId = recordingId;
            MediaFileType = mediaFileType;
            MediaTypes = mediaTypes;
            StartTimeUtc = startTimeUtc;
            EndTimeUtc = endTimeUtc;
            SizeMB = sizeMB;
            FileLocation = fileLocation;
            // Each status starts as Pending if MediaTypes has that type and as NotAvailable
            // otherwise; for example, Video|Audio gives Pending, Pending and NotAvailable.
            VideoStatus = InitialStatus(MediaTypeFlag.Video);
            AudioStatus = InitialStatus(MediaTypeFlag.Audio);
            MetadataStatus = InitialStatus(MediaTypeFlag.Metadata);
        }

        [DataMember]
        public RecordingId RecordingId { get; private set; }

        [DataMember]
        public MediaFileType MediaFileType { get; private set; }

        [DataMember]
        public MediaTypeFlag MediaTypes { get; private set; }

        [DataMember]
        public DateTime StartTimeUtc { get; private set; }

        [DataMember]
        public DateTime EndTimeUtc { get; private set; }

        [DataMember]
        public double SizeMB { get; private set; }

        [DataMember]
        public string FileLocation { get; private set; }

        /// <summary>
        /// The internal setters let SetStatus change the statuses while the descriptive properties
        /// keep private setters.
        /// </summary>
        [DataMember]
        public MediaStatus VideoStatus { get; internal set; }

        [DataMember]
        public MediaStatus AudioStatus { get; internal set; }

        [DataMember]
        public MediaStatus MetadataStatus { get; internal set; }

        [IgnoreDataMember]
        public TimeSpan Duration => EndTimeUtc - StartTimeUtc;

        /// <summary>
        /// Every media type the clip holds has been transferred and confirmed.
        /// </summary>
        [IgnoreDataMember]
        public bool IsComplete => Statuses.All(s => s == MediaStatus.Complete);

        /// <summary>
        /// The transfer of one of the clip's media types failed.
        /// </summary>
        [IgnoreDataMember]
        public bool IsError => Statuses.Any(s => s == MediaStatus.Error);

        /// <summary>
        /// NotAvailable entries are dropped, so IsComplete asks whether every type the clip has is
        /// Complete; a clip with no media types gives an empty sequence, so IsComplete is true and
        /// IsError is false.
        /// </summary>
        private IEnumerable<MediaStatus> Statuses =>
            new[] { VideoStatus, AudioStatus, MetadataStatus }.Where(s => s != MediaStatus.NotAvailable);

        /// <summary>
        /// Only types that are both requested and present change; for example, a Video|Metadata
        /// mask on an Audio|Metadata clip sets only MetadataStatus, so NotAvailable entries stay as
        /// they are.
        /// </summary>
        internal void SetStatus(MediaTypeFlag mediaType, MediaStatus status)
        {
            if (mediaType.HasFlag(MediaTypeFlag.Video) && MediaTypes.HasFlag(MediaTypeFlag.Video))
            {
                VideoStatus = status;
            }

            if (mediaType.HasFlag(MediaTypeFlag.Audio) && MediaTypes.HasFlag(MediaTypeFlag.Audio))
            {
                AudioStatus = status;
            }

            if (mediaType.HasFlag(MediaTypeFlag.Metadata) && MediaTypes.HasFlag(MediaTypeFlag.Metadata))
            {
                MetadataStatus = status;
            }
        }

        public override bool Equals(object obj)
        {
            // Statuses are left out, and FileLocation is compared ignoring case.
            return obj is MediaClip other
                && RecordingId == other.RecordingId
                && MediaFileType == other.MediaFileType
                && MediaTypes == other.MediaTypes
                && StartTimeUtc == other.StartTimeUtc
                && EndTimeUtc == other.EndTimeUtc
                && string.Equals(FileLocation, other.FileLocation, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Only the recording id and the span feed the hash, all fields that Equals also
                // compares; a null RecordingId counts as 0, and unchecked lets the multiply-xor
                // steps wrap on overflow.
                var hash = RecordingId?.GetHashCode() ?? 0;
                hash = (hash * 397) ^ StartTimeUtc.GetHashCode();
                return (hash * 397) ^ EndTimeUtc.GetHashCode();
            }
        }

        public override string ToString()
        {
            // The round-trip "o" format keeps each time's full precision and its Kind in the text.
            return $"{RecordingId} {MediaFileType} [{MediaTypes}] {StartTimeUtc:o} - {EndTimeUtc:o} {FileLocation} " +
                $"(Video: {VideoStatus} Audio: {AudioStatus} Metadata: {MetadataStatus})";
        }

        private MediaStatus InitialStatus(MediaTypeFlag mediaType)
        {
            return MediaTypes.HasFlag(mediaType) ? MediaStatus.Pending : MediaStatus.NotAvailable;
        }
    }
}
