// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform
{
    public enum ServerType
    {
        // The older product line ranks below StandardCorporate: the service supports it no more.
        StandardEnterprise = -2,
        StandardCorporate = -1,
        Unknown = 0,
        Corporate = 1,
        Expert = 2,
        ProfessionalPlus = 3,
        ExpressPlus = 4,
        EssentialPlus = 5,
        Professional = 6,
        Express = 7,
        Essential = 8
    }
}
