// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;

namespace VideoOS.Platform.Data
{
    public class MetadataPlaybackData
    {
        public MetadataPlaybackData(DateTime dateTime, MetadataContent content)
        {
            DateTime = dateTime;
            Content = content;
        }

        public DateTime DateTime { get; }
        public MetadataContent Content { get; }
    }
}
