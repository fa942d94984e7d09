// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.Data
{
    public class MetadataContent
    {
        private readonly string metadata;

        public MetadataContent(string metadata)
        {
            this.metadata = metadata;
        }

        public string GetMetadataString() => metadata;
    }
}
