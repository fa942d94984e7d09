// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.ConfigurationAPI
{
    public class ConfigurationItem
    {
        public string DisplayName { get; set; }
        public string ItemType { get; set; }
        public string Path { get; set; }
        public string ParentPath { get; set; }
        public Property[] Properties { get; set; } = new Property[0];
        public ConfigurationItem[] Children { get; set; } = new ConfigurationItem[0];
        public bool ChildrenFilled { get; set; }
        public EnableProperty EnableProperty { get; set; }
        public string[] MethodIds { get; set; } = new string[0];

        public override string ToString() => $"{ItemType} {Path} ({DisplayName})";
    }
}
