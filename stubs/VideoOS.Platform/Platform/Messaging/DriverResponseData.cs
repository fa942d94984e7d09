// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.Messaging
{
    public class DriverResponseData
    {
        public object SyncObject { get; set; }
        public bool Success { get; set; }
        public string Response { get; set; }
        public string ErrorText { get; set; }
    }
}
