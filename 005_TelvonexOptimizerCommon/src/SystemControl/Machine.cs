/*
 * Holds what is known about one host in a machine listing: its host name, resolved IP addresses, a
 * display name, and keyed maps of its modules, sessions and services. SystemManager fills these
 * maps and ToString renders the whole machine as an indented text block.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text;

namespace Telvonex.OptimizerCommon.SystemControl
{
    [Localizable(false)]
    public class Machine
    {
        public Machine(string hostName, List<IPAddress> ipAddressList, string displayName)
        {
            this.HostName = hostName;
            this.IpAddresses = ipAddressList;

            // Falls back to the host name when displayName is null or empty, so ("srv01", ips, "")
            // displays as "srv01".
            this.DisplayName = string.IsNullOrEmpty(displayName)?hostName:displayName;
        }
        public string DisplayName { get; }

        public string HostName { get; }

        public List<IPAddress> IpAddresses { get; }

        /// <summary>
        /// Concurrent dictionaries let entries be added or replaced by key without outside locking;
        /// SystemManager keys modules by name and sessions and services by id.
        /// </summary>
        public ConcurrentDictionary<string, Module> ModuleList { get; } = new ConcurrentDictionary<string, Module>();

        public ConcurrentDictionary<string,Session> SessionList { get; } =new ConcurrentDictionary<string, Session>();

        public ConcurrentDictionary<string, Service> ServiceList { get; } = new ConcurrentDictionary<string, Service>();

        /// <summary>
        /// Writes a header line, then each section heading indented by one tab and each entry by
        /// two tabs using the entry's own ToString; an empty section still prints its heading.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder();
            str.AppendLine("Machine: " + this.DisplayName);

            str.AppendLine("\tModules:");
            foreach (var module in ModuleList.Values)
            {
                str.AppendLine($"\t\t{module}");
            }
            str.AppendLine("\tSessions:");
            foreach (var session in SessionList.Values)
            {
                str.AppendLine($"\t\t{session}");
            }
            str.AppendLine("\tServices:");
            foreach (var service in ServiceList.Values)
            {
                str.AppendLine($"\t\t{service}");
            }

            return str.ToString();
        }
    }
}
