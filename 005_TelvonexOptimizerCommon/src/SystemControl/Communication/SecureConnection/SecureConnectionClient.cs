using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage;
using VideoOS.Platform;
using VideoOS.Platform.Login;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    /// <summary>
    /// Represents a secure connection client.
    /// </summary>
    public class SecureConnectionClient : ISecureConnectionClient
    {
        private const int TimeoutSec = 10;

        private readonly IKnownEndPointService knownEndPointService;
        private readonly string messageId;

        /// <summary>
        /// Initializes a new instance of <see cref="SecureConnectionClient"/> class with default <see cref="VideoOS.Platform.MessageCommunication"/>.
        /// </summary>
        /// <param name="messageId">The message id.</param>
        public SecureConnectionClient(string messageId)
        {
            this.messageId = messageId;
            knownEndPointService = new KnownEndPointService();
        }

        /// <summary>
        /// Request an authorization.
        /// </summary>
        /// <param name="knownEndpoint">The known end point, for now only recording server is supported.</param>
        /// <param name="ct">The cancellation token source.</param>
        /// <returns>The secure connection information.</returns>
        /// <exception cref="SecureConnectionException">The error reason is <see cref="SecureConnectionError.UnsupportedVMSVersion"/> if the pre-2024R1 VMS is used.</exception>
        public async Task<ConnectionInfo> AuthorizeAsync(KnownEndpoint knownEndpoint, CancellationToken ct = default)
        {
            // Verify the VMS version before getting the identity token for runtime optimization.
            if (knownEndpoint == KnownEndpoint.SecureRecordingServer)
            {
                if (!XProtectVersionService.IsSameOrNewerServerVersion(XProtectVersions.Version2024R1))
                {
                    throw new SecureConnectionException(SecureConnectionError.UnsupportedVMSVersion);
                }
            }

            // Find the specified service
            var endPoint = knownEndPointService.FindFqidForKnownEndPoint(knownEndpoint, ct);
            return await AuthorizeAsync(endPoint, ct);
        }

        /// <summary>
        /// Request an authorization.
        /// </summary>
        /// <param name="endPoint">The known end point.</param>
        /// <param name="ct">The cancellation token source.</param>
        /// <returns>The secure connection information.</returns>
        public async Task<ConnectionInfo> AuthorizeAsync(FQID endPoint, CancellationToken ct = default)
        {
            ConnectionInfo connInfo = null;
            var simpleMessageClient = new SimpleMessageClient<SecureConnectionData>(messageId);
            simpleMessageClient.OnResponseReceived += (s, e) =>
            {
                var response = e.Data.Response;
                connInfo = new ConnectionInfo(response.Address, response.AccessToken, response.PublicCertificateKey,
                    response.ExpireTime);
            };

            var data = new SecureConnectionData(new SecureConnectionParameters(GetIdentityToken()), null);
            var cookie = Guid.NewGuid().ToString();
            await simpleMessageClient.SendMessageAsync(data, new FQID[] { endPoint }, true, TimeoutSec, cookie, ct);

            return connInfo;
        }

        private string GetIdentityToken()
        {
            var loginSettings = LoginSettingsCache.GetLoginSettings(EnvironmentManager.Instance.CurrentSite);
            return loginSettings.IdentityTokenCache.Token;
        }
    }
}
