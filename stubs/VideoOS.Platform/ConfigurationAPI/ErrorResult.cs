// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.ConfigurationAPI
{
    public class ErrorResult
    {
        public string ErrorText { get; set; }
        public string ErrorTextId { get; set; }
        public string ErrorProperty { get; set; }
    }
}
