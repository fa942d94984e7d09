/*
 * Gets connection info for an endpoint named either by FQID or as a known endpoint.
 * SecureConnectionError lists the failure reasons, and GenericError, being 0, is the default
 * value.
 */
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    public interface ISecureConnectionClient
    {
        Task<ConnectionInfo> AuthorizeAsync(FQID endPoint, CancellationToken ct = default);
        Task<ConnectionInfo> AuthorizeAsync(KnownEndpoint knownEndpoint, CancellationToken ct = default);
    }

    public enum SecureConnectionError
    {
        GenericError,
        AccessDenied,
        AuthenticationFailure,
        ServerNotAvailable,
        ServerNotInstalled,
        UnsupportedVMSVersion
    }
}
