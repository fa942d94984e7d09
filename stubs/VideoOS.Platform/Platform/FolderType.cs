// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform
{
    public enum FolderType
    {
        No,
        SystemDefined,
        UserDefined
    }
}
