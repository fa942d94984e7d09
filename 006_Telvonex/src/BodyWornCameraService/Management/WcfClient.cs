/*
 * Creates a command service client for the login's management server, using a basic HTTP binding
 * whose received-message limit is raised to int.MaxValue.
 */
using System;
using System.ServiceModel;
using VideoOS.Common.Proxy.Server.WCF;
using VideoOS.Platform.Login;

namespace Telvonex.BodyWornCameraService.Management
{
    /// <summary>
    /// Creates the client of the management server's command service for the login.
    /// </summary>
    internal static class WcfClient
    {
        private const string ServiceAddress = "ManagementServer/ServerCommandService.svc";

        public static ServerCommandServiceClient CreateWcfClient(LoginSettings loginSettings)
        {
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            // The relative path is resolved against the login URI, replacing its last path segment
            // unless that URI ends with a slash.
            var address = new EndpointAddress(new Uri(loginSettings.Uri, ServiceAddress));
            return new ServerCommandServiceClient(binding, address);
        }
    }
}
