// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    /// <summary>The plug-in option sets kept on the management server of a site.</summary>
    public class MIPKindFolder
    {
        private readonly ServerId serverId;

        public MIPKindFolder(ServerId serverId)
        {
            this.serverId = serverId;
        }

        /// <summary>The options stored under the id, or null when there are none.</summary>
        public MIPOptionProperties GetMipOptionProperties(Guid id)
        {
            var site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            var node = site.GetOptions(id, false);
            return node == null ? null : new MIPOptionProperties(id, node.OuterXml);
        }
    }
}
