// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.Data
{
    /// <summary>Steps through the metadata recorded for a device.</summary>
    public class MetadataPlaybackSource
    {
        private readonly Item item;
        private List<KeyValuePair<DateTime, string>> recording;
        private int position = -1;

        public MetadataPlaybackSource(Item item)
        {
            this.item = item;
        }

        public void Init()
        {
            recording = MetadataRecording.Of(item.FQID.ObjectId);
        }

        public void Close()
        {
            recording = null;
        }

        /// <summary>The first packet at or after the time.</summary>
        public MetadataPlaybackData GetNext(DateTime dateTime)
        {
            position = recording.FindIndex(p => p.Key >= dateTime.ToUniversalTime());
            return Current();
        }

        public MetadataPlaybackData GetNext()
        {
            position = position < 0 ? -1 : position + 1;
            return Current();
        }

        /// <summary>The last packet at or before the time.</summary>
        public MetadataPlaybackData GetAtOrBefore(DateTime dateTime)
        {
            position = recording.FindLastIndex(p => p.Key <= dateTime.ToUniversalTime());
            return Current();
        }

        public MetadataPlaybackData GetPrevious()
        {
            position = position < 0 ? -1 : position - 1;
            return Current();
        }

        private MetadataPlaybackData Current()
        {
            if (position < 0 || position >= recording.Count)
            {
                return null;
            }

            var packet = recording[position];
            return new MetadataPlaybackData(packet.Key, new MetadataContent(packet.Value));
        }
    }
}
