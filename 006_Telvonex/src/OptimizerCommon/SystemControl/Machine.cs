/*
 * Holds what discovery has learned about one host: its name, its resolved addresses, and
 * collections of modules, sessions and services that can be filled concurrently. ToString turns
 * all of it into a multi-line text dump.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text;

namespace Telvonex.OptimizerCommon.SystemControl
{
    [Localizable(false)]
    internal class Machine
    {
        public string DisplayName { get; }

        public string HostName { get; }

        public List<IPAddress> IpAddresses { get; }

        /// <summary>
        /// Concurrent dictionaries, because message callbacks and the discovery task add entries
        /// from different threads. In the shown callers, modules are keyed by display name,
        /// sessions by endpoint id and services by service id.
        /// </summary>
        public ConcurrentDictionary<string, Module> ModuleList { get; } = new ConcurrentDictionary<string, Module>();
        public ConcurrentDictionary<string, Session> SessionList { get; } = new ConcurrentDictionary<string, Session>();
        public ConcurrentDictionary<string, Service> ServiceList { get; } = new ConcurrentDictionary<string, Service>();

        public Machine(string hostName, List<IPAddress> ipAddressList, string displayName)
        {
            HostName = hostName;
            IpAddresses = ipAddressList;
            // A null or empty display name falls back to the host name. For example, ("srv01",
            // ips, "") prints as "Machine: srv01".
            DisplayName = String.IsNullOrEmpty(displayName) ? hostName : displayName;
        }

        public override string ToString()
        {
            // The output is a header line followed by three tab-indented sections, with each entry
            // on its own double-indented line. Empty sections still print their heading.
            var sb = new StringBuilder();
            sb.AppendLine("Machine: " + DisplayName);

            sb.AppendLine("\tModules:");
            foreach (var module in ModuleList.Values)
            {
                sb.AppendLine(string.Format("\t\t{0}", module));
            }

            sb.AppendLine("\tSessions:");
            foreach (var session in SessionList.Values)
            {
                sb.AppendLine(string.Format("\t\t{0}", session));
            }

            sb.AppendLine("\tServices:");
            foreach (var service in ServiceList.Values)
            {
                sb.AppendLine(string.Format("\t\t{0}", service));
            }

            return sb.ToString();
        }
    }
}
