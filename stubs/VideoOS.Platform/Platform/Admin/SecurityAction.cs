// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.Admin
{
    /// <summary>A permission a plug-in declares for its items (an id and its display text).</summary>
    public class SecurityAction
    {
        public SecurityAction(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
    }
}
