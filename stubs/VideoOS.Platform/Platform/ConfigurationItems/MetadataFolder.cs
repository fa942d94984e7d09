// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System.Collections.Generic;

namespace VideoOS.Platform.ConfigurationItems
{
    public class MetadataFolder : DeviceFolder<Metadata>
    {
        internal MetadataFolder(string path)
            : base(path, "Metadata", i => new Metadata(i))
        {
        }

        public List<Metadata> Metadatas => Items;
    }
}
