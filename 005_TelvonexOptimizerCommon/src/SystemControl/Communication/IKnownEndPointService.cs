/*
 * Resolves a named well-known server endpoint to its FQID. EventServer is 0 and
 * SecureRecordingServer is 1.
 */
using System.Threading;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.SystemControl.Communication
{
    internal interface IKnownEndPointService
    {
        FQID FindFqidForKnownEndPoint(KnownEndpoint knownEndpoint, CancellationToken ct = default);
    }
    public enum KnownEndpoint
    {
        EventServer,
        SecureRecordingServer
    }
}
