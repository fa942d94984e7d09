// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
namespace VideoOS.Platform.ConfigurationItems
{
    /// <summary>A configuration change the management server carries out; the stand-in does it at once.</summary>
    public class ServerTask
    {
        internal ServerTask(string path, string errorText = null)
        {
            Path = path;
            ErrorText = errorText ?? string.Empty;
            State = errorText == null ? StateEnum.Success : StateEnum.Error;
        }

        public string Path { get; }
        public StateEnum State { get; private set; }
        public string ErrorText { get; }

        public void UpdateState()
        {
        }
    }
}
