// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using VideoOS.Platform.Data;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.Live
{
    public delegate void MetadataLiveContentHandler(MetadataLiveSource sender, MetadataLiveContent e);

    /// <summary>Hands on the metadata of a device as it is recorded, once started.</summary>
    public class MetadataLiveSource
    {
        private readonly Item item;

        public MetadataLiveSource(Item item)
        {
            this.item = item;
        }

        public bool LiveModeStart { get; set; }

        public event MetadataLiveContentHandler LiveContentEvent;

        public void Init()
        {
            MetadataRecording.Recorded += OnRecorded;
        }

        public void Close()
        {
            MetadataRecording.Recorded -= OnRecorded;
        }

        private void OnRecorded(Guid deviceId, DateTime utcTime, string metadata)
        {
            if (LiveModeStart && deviceId == item.FQID.ObjectId)
            {
                LiveContentEvent?.Invoke(this, new MetadataLiveContent(utcTime, new MetadataContent(metadata)));
            }
        }
    }
}
