using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.ServiceDiscovery
{
    internal class WellKnownUriConfiguration
    {
        [JsonConstructor]
        public WellKnownUriConfiguration(string productVersion, string unsecureManagementServer,
                                         string secureManagementServer, string identityProvider,
                                         string[] apiGateways)
        {
            ProductVersion = productVersion;
            UnsecureManagementServer = unsecureManagementServer;
            SecureManagementServer = secureManagementServer;
            IdentityProvider = identityProvider;
            ApiGateways = apiGateways;
        }

        /// <summary>
        ///     Version of the binaries that compose the data plane.
        /// </summary>
        public string ProductVersion { get; }

        /// <summary>
        ///     A URI for the management plane that can be used irrespective of whether the recording server is inside the 
        ///     management plane's local network or rely on a secure network connection. This URI will not enforce a secure 
        ///     connection. This URI is only guaranteed to be available if <see cref="SecureManagementServer"/> is unavailable.
        /// </summary>
        public string UnsecureManagementServer { get; }

        /// <summary>
        ///     A URI for the management plane that will enforce a secure connection. This URI is not guaranteed to be available
        ///     since it might require that the recording server is within the cluster.
        /// </summary>
        public string SecureManagementServer { get; }

        public string IdentityProvider { get; }

        /// <summary>
        ///     URI for Api Gateways configured on Management Server(s). Information about multiple Management 
        ///     Servers, if configured in a cluster, is available in the JSON.
        /// </summary>
        public string[] ApiGateways { get; }
    }
}
