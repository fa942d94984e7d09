/*
 * Resolves a host name to its IP addresses and compares hosts by address overlap. IsSameMachine
 * builds on TryGetIpAddressesFromDnsName, so a name that fails to resolve counts as a different
 * machine.
 */
using Telvonex.OptimizerCommon.Tracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Telvonex.OptimizerCommon.SystemControl
{
    internal static class DnsNameHelper
    {
        public static bool TryGetIpAddressesFromDnsName(string hostname, out List<IPAddress> ipList)
        {
            try
            {
                ipList = new List<IPAddress>(Dns.GetHostAddresses(hostname));
                return true;
            }
            catch (Exception error)
            {
                // A SocketException, which Dns raises for a name it cannot resolve, is not
                // tracked. Any other exception is tracked. Both cases return false with an empty
                // list.
                if (!(error is SocketException))
                {
                    Tracker.Instance.TrackError("Get IP List Error", error, "Hostname: " + hostname);
                }
            }

            ipList = new List<IPAddress>();
            return false;
        }

        public static bool IsSameMachine(string hostname, List<IPAddress> ipList)
        {
            var isSameMachine = false;

            if (TryGetIpAddressesFromDnsName(hostname, out var otherIpList))
            {
                isSameMachine = otherIpList.Any(ip => ipList.Any(ip2 => ip2.Equals(ip)));
            }
            return isSameMachine;
        }
    }
}
