/*
 * Holds one server service on a machine, keyed by Id in Machine.ServiceList. Its text is the
 * server type, followed by the IP in parentheses when one is known.
 */
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.SystemControl
{
    [Localizable(false)]
    internal class Service
    {
        public string Id { get; }

        public string ServerType { get; }

        public string Ip { get; }

        public Service(string id, string serverType, string ip)
        {
            Id = id;
            ServerType = serverType;
            Ip = ip;
        }

        public override string ToString()
        {
            return ServerType + (string.IsNullOrEmpty(Ip) ? string.Empty : " (" + Ip + ")");
        }
    }
}
