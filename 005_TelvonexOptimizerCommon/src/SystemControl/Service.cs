/*
 * Immutable record of one server service on a machine with id, server type and IP text; ToString
 * shows the type and adds the IP in parentheses only when one is set.
 */
using Telvonex.OptimizerCommon.Properties;
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.SystemControl
{
    [Localizable(false)]
    public class Service
    {
        public Service(string id, string serverType, string ip)
        {
            Id = id;
            ServerType = serverType;
            Ip = ip;
        }

        public string Id { get; }

        public string ServerType { get; }
        public string Ip { get; }

        public override string ToString()
        {
            return ServerType + (string.IsNullOrEmpty(Ip)?string.Empty: $" ({Ip})");
        }
    }
}
