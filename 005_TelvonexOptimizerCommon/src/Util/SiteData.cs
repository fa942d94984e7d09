using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// One site of a (federated) VMS.
    /// </summary>
    public class SiteData
    {
        public SiteData(ServerId siteId, bool isMasterSite)
        {
            SiteId = siteId;
            IsMasterSite = isMasterSite;
        }

        public ServerId SiteId { get; }

        public bool IsMasterSite { get; }
    }
}
