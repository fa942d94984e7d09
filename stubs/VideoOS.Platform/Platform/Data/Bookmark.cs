// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System;

namespace VideoOS.Platform.Data
{
    public class Bookmark
    {
        internal Bookmark(FQID bookmarkFqid, FQID deviceFqid)
        {
            BookmarkFQID = bookmarkFqid;
            GetDeviceFQID = deviceFqid;
        }

        public FQID BookmarkFQID { get; }
        public FQID GetDeviceFQID { get; }
        public DateTime TimeBegin { get; set; }
        public DateTime TimeTrigged { get; set; }
        public DateTime TimeEnd { get; set; }
        public string Reference { get; set; }
        public string Header { get; set; }
        public string Description { get; set; }
    }
}
