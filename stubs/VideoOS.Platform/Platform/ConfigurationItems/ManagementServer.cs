// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System.Linq;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    /// <summary>The management server of the site the application is logged in to.</summary>
    public class ManagementServer
    {
        public ManagementServer(FQID fqid)
        {
            var site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            var item = site.Find("/");
            ServerId = site.ManagementServerId;
            Id = ServerId.Id.ToString();
            ComputerName = ServerId.ServerHostname;
            DisplayName = item.Properties.FirstOrDefault(p => p.Key == "Name")?.Value ?? item.DisplayName;
            RecordingServerFolder = new RecordingServerFolder(site);
        }

        public ServerId ServerId { get; }
        public string Id { get; }
        public string ComputerName { get; }
        public string DisplayName { get; }
        public RecordingServerFolder RecordingServerFolder { get; }
        public CameraGroupFolder CameraGroupFolder { get; } = new CameraGroupFolder();
        public MicrophoneGroupFolder MicrophoneGroupFolder { get; } = new MicrophoneGroupFolder();
        public MetadataGroupFolder MetadataGroupFolder { get; } = new MetadataGroupFolder();
    }
}
