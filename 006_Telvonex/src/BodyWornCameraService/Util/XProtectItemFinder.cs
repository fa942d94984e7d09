/*
 * Finds the master site's recording server that runs on this machine, along with its configuration
 * item. Each recording server's host name is resolved through DNS and compared with this host's
 * own addresses. The first server in list order that matches is returned, and null means there is
 * no master site or no match.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Telvonex.LoggerRegistryConfig;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;

namespace Telvonex.BodyWornCameraService.Util
{
    class XProtectItemFinder
    {
        public const string LinkLocalIPStart = "169.254.";

        public Item GetLocalRecordingServerItem()
        {
            RecordingServer recordingServer = GetLocalRecordingServer();
            // The server's Id string is turned into the GUID used to fetch its Server item.
            return recordingServer == null ? null : Configuration.Instance.GetItem(new Guid(recordingServer.Id), Kind.Server);
        }

        public RecordingServer GetLocalRecordingServer()
        {
            if (EnvironmentManager.Instance.MasterSite == null)
            {
                LoggerRegistryConfig.Log.Error("No master site found");
                return null;
            }
            List<RecordingServer> recordingServers = new ManagementServer(EnvironmentManager.Instance.MasterSite).RecordingServerFolder.RecordingServers;
            foreach (RecordingServer recordingServer in recordingServers)
            {
                if (IsLocalComputer(recordingServer.HostName))
                    return recordingServer;
            }
            return null;
        }

        bool IsLocalComputer(string host)
        {
            try
            {
                var destHostIPs = Dns.GetHostAddresses(host);
                var localHostIPs = Dns.GetHostAddresses(Dns.GetHostName());

                foreach (var destHostIP in destHostIPs)
                {
                    if (IsLinkLocal(destHostIP))
                    {
                        continue;
                    }

                    if (IPAddress.IsLoopback(destHostIP))
                        return true;

                    foreach (var localHostIP in localHostIPs)
                    {
                        if (destHostIP.Equals(localHostIP))
                            return true;
                    }
                }
            }
            catch (SocketException)
            {
                // not enough info, but we could add to logger if this info is needed.
            }
            // A DNS failure for either name also ends here as false.
            return false;
        }

        bool IsLinkLocal(IPAddress address)
        {
            return address.IsIPv6LinkLocal || address.ToString().StartsWith(LinkLocalIPStart, StringComparison.Ordinal);
        }
    }
}
