/*
 * Sends one authorization request and returns its response asynchronously, with optional
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    public interface IAuthorizer
    {
        Task<AuthorizationResponse> RequestAsync(AuthorizationRequest request, CancellationToken ct = default);
    }
}
