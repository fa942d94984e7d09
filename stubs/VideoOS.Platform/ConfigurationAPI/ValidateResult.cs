// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System.Linq;

namespace VideoOS.ConfigurationAPI
{
    public class ValidateResult
    {
        public bool ValidatedOk { get; set; }
        public ErrorResult[] ErrorResults { get; set; } = new ErrorResult[0];
        public ConfigurationItem ResultItem { get; set; }

        public override string ToString() =>
            ValidatedOk ? "OK" : string.Join("; ", ErrorResults.Select(e => e.ErrorProperty + ": " + e.ErrorText));
    }
}
