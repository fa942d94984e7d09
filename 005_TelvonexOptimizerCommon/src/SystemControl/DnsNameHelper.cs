using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Telvonex.OptimizerCommon.SystemControl
{
    /// <summary>
    /// Helper class for DNS queries
    /// </summary>
    public static class DnsNameHelper
    {
        /// <summary>
        /// Gets a list of IpAdresses that match the hostname
        /// </summary>
        /// <param name="hostname">hostname</param>
        /// <param name="ipList">IP List</param>
        /// <returns>true if success</returns>
        public static bool TryGetIpAddressesFromDnsName(string hostname, out List<IPAddress> ipList)
        {
            try
            {
                ipList=new List<IPAddress>(Dns.GetHostAddresses(hostname));
                return true;
            }
            catch (Exception ex)
            {
                if (!(ex is SocketException))
                {
                    Tracker.Instance.TrackError("Get IP List Error", ex, "Hostname: " + hostname);
                }
                // Cannot resolve hostname
            }

            ipList = new List<IPAddress>();
            return false;
        }

        /// <summary>
        /// Determines  if a hostname and an IP List resolved from another hostname
        /// match by any IP lists mutually.
        /// </summary>
        /// <param name="hostname">hostname</param>
        /// <param name="ipList">List of IP to look for.</param>
        /// <returns>true if IP addresses match</returns>
        public static bool IsSameMachine(string hostname, List<IPAddress> ipList)
        {
            var ret=false;
            
            if (TryGetIpAddressesFromDnsName(hostname, out var ipResultList))
            {
                ret = ipResultList.Any(
                    ip => ipList
                        .Any(ip2 => ip2.Equals(ip)));
            }


            return ret;
        }
    }
}
