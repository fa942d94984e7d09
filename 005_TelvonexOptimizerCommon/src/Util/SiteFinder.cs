using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// Finds the sites the application is logged in to, and the site that owns a device.
    /// </summary>
    [Localizable(false)]
    internal class SiteFinder
    {
        public IEnumerable<SiteData> FindAll()
        {
            var masterSite = EnvironmentManager.Instance.MasterSite?.ServerId;
            return EnvironmentManager.Instance.GetSiteItems()
                .Select(site => new SiteData(site.FQID.ServerId, site.FQID.ServerId.Equals(masterSite)));
        }

        /// <summary>
        /// The management server of the site that the device (or server) belongs to.
        /// </summary>
        public ServerId GetServerIdFromFqid(FQID fqid)
        {
            var site = EnvironmentManager.Instance.GetSiteItem(fqid);
            if (site == null)
            {
                throw new InvalidOperationException($"No site found for {fqid}");
            }

            return site.FQID.ServerId;
        }
    }
}
