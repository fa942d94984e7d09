// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform
{
    /// <summary>The site's licence as the login reports it: the product code is the ServerType value.</summary>
    public class LicenseInformation
    {
        public LicenseInformation(int productCode)
        {
            ProductCode = productCode;
        }

        public int ProductCode { get; }
    }
}
