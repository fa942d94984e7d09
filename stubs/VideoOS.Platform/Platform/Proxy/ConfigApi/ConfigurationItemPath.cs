// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.Proxy.ConfigApi
{
    /// <summary>A configuration path such as "Role[id]" or "/RoleFolder", split into item type and id.</summary>
    public class ConfigurationItemPath
    {
        public ConfigurationItemPath(string path)
        {
            Path = path;
            var open = path.IndexOf('[');
            var close = path.LastIndexOf(']');
            if (open > 0 && close > open)
            {
                ItemType = path.Substring(0, open);
                Id = path.Substring(open + 1, close - open - 1);
            }
            else
            {
                ItemType = path.TrimStart('/');
            }
        }

        public string Path { get; }
        public string ItemType { get; }
        public string Id { get; }
    }
}
