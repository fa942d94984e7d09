// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System.Collections.Generic;

namespace VideoOS.Platform
{
    public class Item
    {
        public Item()
        {
            Properties = new Dictionary<string, string>();
        }

        public Item(FQID fqid, string name)
            : this()
        {
            FQID = fqid;
            Name = name;
        }

        public Item(ServerId serverId, System.Guid parentId, System.Guid id, string name, FolderType folderType, System.Guid kind)
            : this(new FQID(serverId, parentId, id, folderType, kind), name)
        {
        }

        public FQID FQID { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
