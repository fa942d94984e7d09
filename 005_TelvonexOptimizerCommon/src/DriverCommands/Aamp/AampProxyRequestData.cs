/*
 * Carries the proxy endpoint for an AAMP driver request, serialized by Newtonsoft.Json under the
 * "endpoint" key.
 */
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.DriverCommands.Aamp
{
    public class AampProxyRequestData
    {
        [JsonConstructor]
        public AampProxyRequestData(AampApiProxyEndpoint endpoint)
        {
            Endpoint = endpoint;
        }

        [JsonProperty("endpoint")]
        public AampApiProxyEndpoint Endpoint { get; private set; }
    }
}
