// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using VideoOS.Platform.Data;

namespace VideoOS.Platform.Live
{
    public class MetadataLiveContent
    {
        public MetadataLiveContent(DateTime beginTime, MetadataContent content)
        {
            BeginTime = beginTime;
            Content = content;
        }

        public DateTime BeginTime { get; }
        public MetadataContent Content { get; }
    }
}
