// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: remote retrieval, only the members the project calls.
namespace VideoOS.Platform.SDK.RemoteRetrievalTasks
{
    public enum TaskState
    {
        Inactive,
        InProgress,
        Finished,
        Complete,
        Error
    }
}
